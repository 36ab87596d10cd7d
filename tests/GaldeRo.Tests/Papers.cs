/*
 * Builds the paper description that the platform serves for general sheets, plus the objective
 * answers the scans are drawn with and checked against. General fixes the layout that the
 * end-to-end tests rely on: a 0.4-high objective area of 20 questions from
 * RecognitionTests.Objective, and subjective areas on pages 1 and 2. Answers is shared between
 * drawing and assertions, so changing it changes both what is filled and what is expected.
 */
using System.Collections.Generic;
using GaldeRo.Model.Input;

namespace GaldeRo.Tests
{
    /// <summary>
    /// Papers of general sheets as the platform describes them.
    /// </summary>
    public static class Papers
    {
        /// <summary>
        /// Shorthand for one subjective question entry; IsEndLine defaults to true, so only a
        /// question followed by another on the same line needs false.
        /// </summary>
        public static SubjectiveDetails Detail(string text, int scoringMethod, decimal percent, bool isEndLine = true) =>
            new SubjectiveDetails { Text = text, ScoringMethod = scoringMethod, Percent = percent, IsEndLine = isEndLine };

        /// <summary>
        /// Page 1: objectives 1-20 and subjectives 21 (score bar), 22, 23; page 2: subjectives 31, 32.
        /// </summary>
        public static AnswerFeature General(string paperId, bool everyPageHaveHeader = true, bool vertical = false, string version = "B", string callBackUrl = "")
        {
            // Two lines of two groups of five give questions 1-20, numbered as
            // RecognitionTests.Objective lays them out.
            Objective objective = RecognitionTests.Objective(vertical, 2);
            return new AnswerFeature
            {
                AnswerSheetBaseInfo = new AnswerSheetBaseInfo { SetID = "SET1", PaperID = paperId, Layer = "1", SchoolID = "SCH1", VersionCode = version, CallBackUrl = callBackUrl, EveryPageHaveHeader = everyPageHaveHeader },
                Objectives = new List<Objective> { objective },
                Subjectives = new List<Subjective>
                {
                    new Subjective { PageIndex = 1, Height = 0.55m, Content = new SubjectiveContent { LineFeatures = new List<SubjectiveLineFeature>
                    {
                        new SubjectiveLineFeature { WithTitle = true, Details = new List<SubjectiveDetails> { Detail("21", 2, 2) } },
                        new SubjectiveLineFeature { Details = new List<SubjectiveDetails> { Detail("22", 3, 0.5m, false), Detail("23", 3, 0.5m) } }
                    } } },
                    new Subjective { PageIndex = 2, Height = 1, Content = new SubjectiveContent { LineFeatures = new List<SubjectiveLineFeature>
                    {
                        new SubjectiveLineFeature { WithTitle = true, Details = new List<SubjectiveDetails> { Detail("31", 3, 3) } },
                        new SubjectiveLineFeature { Details = new List<SubjectiveDetails> { Detail("32", 3, 3) } }
                    } } }
                }
            };
        }

        /// <summary>
        /// Only 7 of the 20 objectives are answered; every other question is drawn empty and
        /// expected back as an empty string.
        /// </summary>
        public static readonly Dictionary<string, string> Answers = new Dictionary<string, string> { ["1"] = "A", ["2"] = "B", ["3"] = "C", ["4"] = "D", ["9"] = "B", ["12"] = "C", ["20"] = "A" };
    }
}
