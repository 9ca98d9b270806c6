using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

// The tests share the runtime's default proxy, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeLio.Net.CodeProject.Tests
{
    public class JobTests
    {
        private const String Id = "1001";

        /// <summary>
        /// Builds the data file's contents: a single member keyed by Id, with lower-case property
        /// names that the site's case-insensitive JSON options map onto Member. Each optional
        /// argument lets a test change just that one field between two writes.
        /// </summary>
        private static object Data(object[] articles = null, object[] comments = null, String status = "Gold", int messages = 1024, String company = "Example Ltd")
        {
            return new Dictionary<String, object>
            {
                [Id] = new
                {
                    name = "Jane Doe", status, messages, messagePoints = 3500, articlesSubmitted = 1200, articlePoints = 4100,
                    biography = "Line one\nLine two", location = "Australia", jobTitle = "Engineer", company,
                    memberSince = "2004-03-15", homepage = "http://www.example.com/", comments, articles
                }
            };
        }

        /// <summary>
        /// An article; one without a rating has no votes or popularity either
        /// </summary>
        private static object Article(String title, int pageViews, double? rating)
        {
            // The link and description are derived from the title, so a test can check them by
            // name; for example, Alpha gives /KB/Alpha.aspx and About Alpha.
            return new
            {
                title, link = "/KB/" + title + ".aspx", description = "About " + title, lastUpdated = "2008-01-03", pageViews, rating,
                votes = rating == null ? (int?)null : 27, popularity = rating == null ? (double?)null : 6.44
            };
        }

        private static object Posted(String name, String where)
        {
            // @in escapes the C# keyword, so the JSON property is named in and lands in
            // Comment.In.
            return new { name, @in = where };
        }

        [Fact]
        public void ArticlesSummaryReadsEveryArticleOnce()
        {
            using StandIn site = new StandIn(Data(new[] { Article("Alpha", 12345, 4.5), Article("Beta", 45, null) }));
            ArticlesSummary summary = new ArticlesSummary(Id);
            List<Article> added = new List<Article>();
            summary.ArticleAdded += (sender, article) => added.Add(article);
            // The site writes "4.5" whatever the reader's culture; this one has a decimal comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            Assert.True(summary.update(site.Proxy));
            // The second update sees the same two articles, so the comparison below holds only if
            // it raises no further ArticleAdded events.
            Assert.True(summary.update(site.Proxy));
            // Assert.Equal compares the two sequences element by element, so the events must also
            // arrive in the order of Articles.
            Assert.Equal(summary.Articles, added);
            Article alpha = summary.Articles.Single(a => a.Title == "Alpha");
            Assert.Equal("/KB/Alpha.aspx", alpha.Link);
            Assert.Equal("About Alpha", alpha.Description);
            Assert.Equal(new DateTime(2008, 1, 3), alpha.LastUpdated);
            Assert.Equal(12345, alpha.PageViews);
            Assert.Equal(4.5, alpha.Rating);
            Assert.Equal(27, alpha.Votes);
            Assert.Equal(6.44, alpha.Popularity);
            Article beta = summary.Articles.Single(a => a.Title == "Beta");
            Assert.Equal(45, beta.PageViews);
            // Values missing from the page come back as sentinels rather than as nulls: NaN for
            // the doubles and int.MinValue for the votes.
            Assert.True(double.IsNaN(beta.Rating) && double.IsNaN(beta.Popularity));
            Assert.Equal(int.MinValue, beta.Votes);

            // Stopping the listener early makes the next update fail to connect, and update
            // reports that failure by returning false instead of throwing.
            site.Dispose();
            Assert.False(summary.update(site.Proxy));
        }

        [Fact]
        public void ArticleRaisesEventsForChangedFieldsOnly()
        {
            using StandIn site = new StandIn(Data(new[] { Article("Alpha", 100, 4.5), Article("Beta", 45, null) }));
            ArticlesSummary summary = new ArticlesSummary(Id);
            // The first update fills Articles before any handler is attached, so only the changes
            // made by the second update reach the events list.
            summary.update(site.Proxy);
            List<String> events = new List<String>();
            foreach (Article article in summary.Articles)
            {
                // Since C# 5, foreach declares a fresh variable for each iteration, so each lambda
                // names its own article.
                article.TitleChanged += (sender, value) => events.Add(article.Title + " Title " + value);
                article.DescriptionChanged += (sender, value) => events.Add(article.Title + " Description " + value);
                article.LinkChanged += (sender, value) => events.Add(article.Title + " Link " + value);
                article.LastUpdatedChanged += (sender, value) => events.Add(article.Title + " LastUpdated " + value);
                article.PageViewsChanged += (sender, value) => events.Add(article.Title + " PageViews " + value);
                article.RatingChanged += (sender, value) => events.Add(article.Title + " Rating " + value);
                article.VotesChanged += (sender, value) => events.Add(article.Title + " Votes " + value);
                article.PopularityChanged += (sender, value) => events.Add(article.Title + " Popularity " + value);
            }

            // Only Alpha's page views and rating change. Its votes and popularity stay at 27 and
            // 6.44, because Article sets them from whether the rating is null and not from its
            // value. Beta is unchanged, so no Beta events are expected.
            site.Write(Data(new[] { Article("Alpha", 1500, 4.7), Article("Beta", 45, null) }));
            summary.update(site.Proxy);
            // The comparison also checks order, so the PageViews event must be raised before the
            // Rating event.
            Assert.Equal(new[] { "Alpha PageViews 1500", "Alpha Rating 4.7" }, events);
        }

        [Fact]
        public void AutoUpdatePicksUpNewArticlesUntilStopped()
        {
            using StandIn site = new StandIn(Data(new[] { Article("Alpha", 100, 4.5) }));
            ArticlesSummary summary = new ArticlesSummary(Id);
            int added = 0;
            summary.ArticleAdded += (sender, article) => Interlocked.Increment(ref added);
            summary.UpdateInterval = TimeSpan.FromMilliseconds(300);
            // The first automatic pass may see one or two articles, depending on whether the
            // rewrite below has landed yet, so the test only waits for the total to reach 2.
            summary.AutoUpdate = true;
            site.Write(Data(new[] { Article("Alpha", 100, 4.5), Article("Beta", 45, null) }));
            // SpinUntil gives up after ten seconds. Interlocked and Volatile are used because the
            // handler may run on another thread than the test.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref added) == 2, 10000));
            // A foreground thread would keep the process alive after Main returns.
            Assert.True(((Thread)typeof(ArticlesSummary).GetField("updateThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(summary)).IsBackground);

            // After AutoUpdate is switched off, Gamma is added and the test waits 1.5 s, which is
            // five intervals of 300 ms. An updater that was still running would have raised a
            // third ArticleAdded event in that time.
            summary.AutoUpdate = false;
            site.Write(Data(new[] { Article("Alpha", 100, 4.5), Article("Beta", 45, null), Article("Gamma", 1, null) }));
            Thread.Sleep(1500);
            Assert.Equal(2, Volatile.Read(ref added));
        }

        [Fact]
        public void UserReadsEveryProfileField()
        {
            using StandIn site = new StandIn(Data());
            // No proxy is passed here, so User reaches the site through the default proxy that
            // StandIn set.
            User user = new User(Id);
            Assert.Equal("Jane Doe", user.MemberName);
            Assert.Equal(User.Status.Gold, user.UserStatus);
            Assert.Equal(1024, user.NumberMessagesPosted);
            Assert.Equal(1200, user.NumberArticlesPosted);
            // The data holds a bare \n, and the site writes line breaks as <br />, so this expects
            // User to turn them back into \r\n.
            Assert.Equal("Line one\r\nLine two", user.Biography);
            Assert.Equal("Australia", user.Location);
            Assert.Equal("Engineer", user.JobTitle);
            Assert.Equal("Example Ltd", user.Company);
            // The site prints this date in a long weekday form, so this checks that User parses
            // that form back to the date alone.
            Assert.Equal(new DateTime(2004, 3, 15), user.MemberSince);
            Assert.Equal("http://www.example.com/", user.Homepage);
        }

        [Fact]
        public void UserReadsCommentNamesFromEveryPageOnce()
        {
            // Three pages: the site lists five comments a page.
            using StandIn site = new StandIn(Data(comments: new[]
            {
                new { article = "Article one" }, Posted("Forum one", "Forum"), Posted("Second article", "Article"), Posted("Page one", "Page"), new { article = "Article three" },
                Posted("Forum two", "Forum"), new { article = "Article one" }, Posted("Fourth article", "Article"), Posted("Forum one", "Forum"), new { article = "Article five" },
                Posted("Page two", "Page")
            }));
            // Eleven comments at five per page need three pages (5, 5 and 1), so User has to
            // follow the Next links to the end.
            User user = new User(Id);
            // Entries posted in an Article count as article comments alongside the plain article
            // entries. Repeats such as Article one appear only once, in first-seen order.
            Assert.Equal(new[] { "Article one", "Second article", "Article three", "Fourth article", "Article five" }, user.ArticleComments);
            // Forum and Page entries both go into ForumComments; the repeated Forum one is again
            // kept only once.
            Assert.Equal(new[] { "Forum one", "Page one", "Forum two", "Page two" }, user.ForumComments);
        }

        [Fact]
        public void UserUpdateRaisesEventsForChangedFieldsAndAddsComments()
        {
            using StandIn site = new StandIn(Data(comments: new[] { Posted("Forum one", "Forum") }));
            User user = new User(Id);
            List<String> events = new List<String>();
            user.MemberNameChanged += (sender, value) => events.Add("MemberName " + value);
            user.UserStatusChanged += (sender, value) => events.Add("UserStatus " + value);
            user.NumberMessagesPostedChanged += (sender, value) => events.Add("NumberMessagesPosted " + value);
            user.NumberArticlesPostedChanged += (sender, value) => events.Add("NumberArticlesPosted " + value);
            user.BiographyChanged += (sender, value) => events.Add("Biography " + value);
            user.LocationChanged += (sender, value) => events.Add("Location " + value);
            user.JobTitleChanged += (sender, value) => events.Add("JobTitle " + value);
            user.CompanyChanged += (sender, value) => events.Add("Company " + value);
            user.MemberSinceChanged += (sender, value) => events.Add("MemberSince " + value);
            user.HomepageChanged += (sender, value) => events.Add("Homepage " + value);

            // A member page with no status sets the status back to Unset.
            site.Write(Data(comments: new[] { Posted("Forum one", "Forum"), Posted("New article", "Article") }, status: null, messages: 1030, company: "Other Ltd"));
            // Of all the profile fields, only the status, message count and company differ, so
            // only their three events are expected, in this order.
            user.update();
            Assert.Equal(new[] { "UserStatus Unset", "NumberMessagesPosted 1030", "Company Other Ltd" }, events);
            // Forum one is not doubled and New article is added, so a repeat read adds only the
            // comment names not already held.
            Assert.Equal(new[] { "New article" }, user.ArticleComments);
            Assert.Equal(new[] { "Forum one" }, user.ForumComments);
        }

        [Fact]
        public void UnknownMemberLeavesEveryFieldUnset()
        {
            using StandIn site = new StandIn(Data(new[] { Article("Alpha", 100, 4.5) }, new[] { Posted("Forum one", "Forum") }));
            // ID 999 is not in the data, so the site answers every page with its No member has
            // that ID paragraph rather than with an error status.
            User user = new User("999");
            Assert.Null(user.MemberName);
            Assert.Equal(User.Status.Unset, user.UserStatus);
            // -1 marks an unset count here, unlike the int.MinValue that an unrated article gives
            // for its votes.
            Assert.Equal(-1, user.NumberMessagesPosted);
            Assert.Empty(user.ForumComments);
            ArticlesSummary summary = new ArticlesSummary("999");
            // update still returns true: the page was fetched, it just lists no articles.
            Assert.True(summary.update(site.Proxy));
            Assert.Empty(summary.Articles);
        }
    }
}
