/*
 * Checks how userReportsDB.UserReportBindList sorts through IBindingList.ApplySort, as a bound
 * grid would call it. Report builds reports whose dateTime is a day in January and whose optional
 * feedbackTime is an hour on 1 February. Sorted applies a sort by property name and returns the
 * ids in list order. The tests cover the date comparison, its Reset notifications and sort state,
 * text sorting and the case where the sender column is null throughout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OutlookAddIn1;
using Xunit;

namespace ObveNo.Tests
{
    public class UserReportBindListTests
    {
        /// <summary>
        /// day sets the January date, and a null feedbackHour leaves feedbackTime null.
        /// </summary>
        private static userReport Report(string id, int day, int? feedbackHour, string sender)
        {
            return new userReport
            {
                id = id,
                dateTime = new DateTime(2026, 1, day),
                feedbackTime = feedbackHour.HasValue ? new DateTime(2026, 2, 1, feedbackHour.Value, 0, 0) : (DateTime?)null,
                sender = sender,
                subject = "s" + id,
                status = "new",
                statusToDisplay = "New"
            };
        }

        private static string Sorted(userReportsDB.UserReportBindList list, string property, ListSortDirection direction)
        {
            ((IBindingList)list).ApplySort(TypeDescriptor.GetProperties(typeof(userReport))[property], direction);
            // Reads the ids in the list's order after the sort, joined by commas.
            return string.Join(",", list.Select(r => r.id));
        }

        [Fact]
        public void DateSort_UsesFeedbackTimeOnlyWhenBothHaveOne()
        {
            var list = new userReportsDB.UserReportBindList(new List<userReport>
            {
                Report("a", 3, 11, "x"), Report("b", 1, null, "x"), Report("c", 2, 10, "x")
            });
            int resets = 0;
            list.ListChanged += (s, e) => resets += e.ListChangedType == ListChangedType.Reset ? 1 : 0;

            // a and c compare by feedback time (c first); b has none and compares by date
            Assert.Equal("b,c,a", Sorted(list, "feedbackTime", ListSortDirection.Ascending));
            // Descending by date gives a (3rd), c (2nd), b (1st). The a and c pair also matches by
            // feedback time, 11 before 10.
            Assert.Equal("a,c,b", Sorted(list, "dateTime", ListSortDirection.Descending));
            Assert.True(((IBindingList)list).IsSorted);
            // a bound grid is told to read the rows again, and reads how they are sorted
            Assert.Equal(2, resets);
            Assert.Equal(ListSortDirection.Descending, ((IBindingList)list).SortDirection);
            Assert.Equal("dateTime", ((IBindingList)list).SortProperty.Name);
        }

        [Fact]
        public void TextSort_OrdersBySender_AndANullSenderLeavesItUnsorted()
        {
            var list = new userReportsDB.UserReportBindList(new List<userReport>
            {
                Report("a", 1, null, "zed"), Report("b", 2, null, "amy")
            });
            Assert.Equal("b,a", Sorted(list, "sender", ListSortDirection.Ascending));

            var withoutSenders = new userReportsDB.UserReportBindList(new List<userReport>
            {
                Report("c", 1, null, null), Report("d", 2, null, null)
            });
            Sorted(withoutSenders, "sender", ListSortDirection.Ascending);
            // With every sender null, the sort does not count as applied.
            Assert.False(((IBindingList)withoutSenders).IsSorted);
        }
    }
}
