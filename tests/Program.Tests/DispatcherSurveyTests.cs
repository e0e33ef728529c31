using System.Collections.Generic;
using System.Linq;
using Dispatcher.Helpers;
using Dispatcher.Xaml.Survey.SurveyViewModel;
using Garvifen.BusinessObjects.Statistic;
using Garvifen.BusinessObjects.Survey;
using Interfaces.DB;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The survey's answer rule: the answers given on a question page become the session's votes,
    /// and the first of them that has a follow-up question is the one followed.
    /// </summary>
    [Collection("DependencyManager")]
    public sealed class DispatcherSurveyTests
    {
        [Fact]
        public void The_answers_given_become_votes_and_the_first_with_a_follow_up_is_followed()
        {
            var votes = new List<SurveyVoteData>();
            using (var container = new TestContainer())
            {
                container.Add(Fake.Of<IDBSurveyManager>(("SaveSurveyVote", a => { votes.Add((SurveyVoteData)a[0]); return null; })));
                var question = new SurveyQuestion { QuestionId = 12 };
                var answers = new[]
                {
                    new AnswerViewModel(new SurveyAnswer { AnswerID = 1 }) { AnswerData = "fast" },
                    new AnswerViewModel(new SurveyAnswer { AnswerID = 2, NextQuestionId = 30 }),
                    new AnswerViewModel(new SurveyAnswer { AnswerID = 3, NextQuestionId = 40 }) { AnswerData = "cheap" },
                    new AnswerViewModel(new SurveyAnswer { AnswerID = 4, NextQuestionId = 50 }) { AnswerData = "near" }
                };

                var followed = SurveyHelper.SaveVotes(question, answers);

                Assert.Equal(3, followed.AnswerID);
                Assert.Equal(new[] { 1, 3, 4 }, votes.Select(v => v.SurveyAnswerId));
                Assert.All(votes, v => Assert.Equal(12, v.SurveyQuestionId));
                Assert.Equal("cheap", votes[1].AnswerData);

                // Nothing given: no vote, and nothing to follow (the page goes back to the list).
                votes.Clear();
                Assert.Null(SurveyHelper.SaveVotes(question, new[] { new AnswerViewModel(new SurveyAnswer { AnswerID = 5, NextQuestionId = 60 }) }));
                Assert.Empty(votes);
            }
        }
    }
}
