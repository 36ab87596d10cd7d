/*
 * Checks a batch of recognized sheet results against a remote student service. It sends the
 * distinct student IDs, together with the school ID of the first result, as JSON, then turns each
 * ID the service reports as wrong into ErrorStudent entries. Each entry points to per-sheet image
 * paths under the TEMPIMG_FOLDER setting. Only response code 20001 yields data; every other code
 * returns an empty CheckXHDto, and codes other than 1 are also logged.
 */
using GaldeRo.Model.Dto;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using GaldeRo.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace GaldeRo.Main
{
    /// <summary>
    /// 考试学号检查类
    /// </summary>
    public class CheckXH
    {
        /// <summary>
        /// 考试考生号检查
        /// </summary>
        /// <param name="rdl"></param>
        /// <returns></returns>
        public static CheckXHDto Check(List<ResultData> rdl)
        {
            // An empty list returns an empty result without sending any request.
            if (rdl.Count == 0)
                return new CheckXHDto();
            //首先调用平台检查学生学号是否在基础平台。
            var sPath = ConfigHelper.ValueItem("TEMPIMG_FOLDER");
            // Distinct sends each ID once, even when a student has several sheets in the batch.
            List<string> StudentIDs =
                rdl.Select(o => o.StuID).Distinct().ToList();
            // The whole batch is checked under the first result's school.
            string SchoolID = rdl[0].SchoolID;

            string JsonStr = JsonConvert.SerializeObject(
                new CheckXHModel()
                {
                    BasicPlatformUrl = BasePlat.GetServerAddr(),
                    SchoolID = SchoolID,
                    StudentIDs = StudentIDs
                });
            string url = SystemHelper.GetSysUrl("P14") + "/api/Student/CheckStudents";
            Dictionary<string, string> dictionary1 = new Dictionary<string, string>
            {
                { "AppKey", "YOUR_APP_KEY" }
            };
            var returnValue = new HttpClientHelper().Post(url, new StringContent(JsonStr, Encoding.UTF8, "application/json"),
                dictionary1);
            JObject joValue = JObject.Parse(returnValue);
            // int.Parse throws if Code is missing or is not an integer, and this method does not
            // catch it.
            int ResponseCode = int.Parse(joValue["Code"].ToString());
            if (ResponseCode == 20001)
            {
                // On this code the Data field holds a compressed string, which is decompressed
                // with ZlibCompress before it is deserialized.
                var sCheckXHResponseModel = JsonConvert.DeserializeObject<CheckXHResponseModel>(
                    ZlibCompress.DecompressString(joValue["Data"].ToString()));
                List<ErrorStudent> ErrorStudents = new List<ErrorStudent>();
                // A wrong ID produces one entry for each matching result. For example, ID "1002"
                // on sheets with PaperIndex 3 and 7 gives two entries, the first using sPath +
                // "1002" + separator + "3-StuID.jpg". IDs that are not in the batch add nothing.
                foreach (string ErrorXH in sCheckXHResponseModel.ErrorStudentIds)
                {
                    if (rdl.Any(o => o.StuID == ErrorXH))
                        foreach (ResultData resultData in rdl.Where(o => o.StuID == ErrorXH).ToList())
                        {
                            ErrorStudents.Add(new ErrorStudent()
                            {
                                ErrorXH = ErrorXH,
                                SrcImgPath = resultData.File,
                                StuIDImgPath = sPath + ErrorXH+System.IO.Path.DirectorySeparatorChar + resultData.PaperIndex + "-StuID.jpg",
                                NameImgPath = sPath + ErrorXH + System.IO.Path.DirectorySeparatorChar + resultData.PaperIndex + "-Name.jpg",
                                ClassImgPath = sPath + ErrorXH + System.IO.Path.DirectorySeparatorChar + resultData.PaperIndex + "-Class.jpg",
                                RightXH = ""
                            });
                        }
                }
                // CourseClassStudents is passed through from the response unchanged.
                CheckXHDto checkXHResponseModel = new CheckXHDto()
                {
                    ErrorStudents = ErrorStudents,
                    CourseClassStudents = sCheckXHResponseModel.CourseClassStudents
                };
                return checkXHResponseModel;
            }
            else if (ResponseCode == 1)
            {
                return new CheckXHDto();
            }
            else
            {
                // Codes other than 20001 and 1 are only logged, and the caller gets an empty
                // result, the same as for an empty batch.
                LogHelper.Msg("学号检查异常，Code：" + ResponseCode.ToString());
                return new CheckXHDto();
            }
        }
    }
}
