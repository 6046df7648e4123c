/*
 * Tests rules the DTOs carry themselves: routing keys named after changed child lists, which
 * booking modes count as online, pruned copies of course details, and hash codes of course status.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.ServiceModel
{
    public class DtoRuleTests
    {
        [Fact]
        public void ChangedAccountsNameTheirCompletedChangesInTheRoutingKey()
        {
            var user = new UserAccount
            {
                PersonList = new List<Person> { new Person { DbChangeAction = DbChangeAction.updated } },
                BankAccounts = new List<BankAccount> { new BankAccount { DbChangeAction = DbChangeAction.insert } },
            };

            // Only the action updated adds .PersonList.updated; the bank account marked insert
            // adds nothing.
            Assert.True(user.ConcatChangedRoutingKeys(out var key));
            Assert.Equal(".PersonList.updated", key);

            // With update instead of updated no list counts as changed, so the result is false and
            // the key empty.
            user.PersonList[0].DbChangeAction = DbChangeAction.update;
            Assert.False(user.ConcatChangedRoutingKeys(out key));
            Assert.Equal("", key);
        }

        [Fact]
        public void OnlyOnlineBookingModesAreBookableOnline()
        {
            Assert.True(BookableEnum.Bookable.IsBookableOnline());
            Assert.True(BookableEnum.OnlineByExternalRequest.IsBookableOnline());
            Assert.True(BookableEnum.OnlyProspectiveBuyer.IsBookableOnline());
            Assert.False(BookableEnum.ByPhone.IsBookableOnline());
            Assert.False(BookableEnum.NotSpecified.IsBookableOnline());
        }

        [Fact]
        public void PrunedCopyDropsListsExceptTheKeptOnesAndLeavesTheSourceAlone()
        {
            var course = new CourseDetails
            {
                Title = "Yoga",
                Dates = new List<CourseDate> { new CourseDate() },
                Venues = new List<CourseVenue> { new CourseVenue() },
                DynamicData = new Dictionary<string, object> { ["x"] = 1 },
            };

            // The key venues keeps the Venues list.
            var copy = course.GetPrunedCopy(new[] { "venues" });

            Assert.Equal("Yoga", copy.Title);
            // Every other list and DynamicData are null in the copy, while the source keeps its
            // own, as the last two asserts check.
            Assert.Null(copy.Dates);
            Assert.Null(copy.DynamicData);
            Assert.Single(copy.Venues);
            Assert.Single(course.Dates);
            Assert.NotNull(course.DynamicData);
        }

        [Fact]
        public void CourseStatusHashFollowsTheBookingExplanations()
        {
            CourseStatus Status(string code) => new CourseStatus
            {
                CourseId = "1",
                BookableExplanations = new List<Reason> { new Reason { ErrorCode = code, Message = "m" } },
            };

            // Two separately built statuses with the same explanation hash alike. Only the error
            // code differs between A and B, so the hash follows the explanations' content.
            Assert.Equal(Status("A").GetHashCode(), Status("A").GetHashCode());
            Assert.NotEqual(Status("A").GetHashCode(), Status("B").GetHashCode());
        }
    }
}
