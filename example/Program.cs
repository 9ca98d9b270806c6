/*
 * Fetches one member's profile and article list through the library's User and ArticlesSummary
 * classes, counts the ArticleAdded events raised by a single summary update, and prints every
 * field and article to the console.
 */
using System;
using MelbeLio.Net.CodeProject;

namespace Example
{
    /// <summary>
    /// Reads a Code Project member's profile, comments and articles, and prints them.
    /// Usage: dotnet run --project example -- MEMBER_ID
    /// </summary>
    class Program
    {
        static void Main(String[] args)
        {
            // args[0] is the member ID, and the same ID is used for both objects; running without
            // an argument throws IndexOutOfRangeException here.
            User user = new User(args[0]);
            ArticlesSummary summary = new ArticlesSummary(args[0]);
            int added = 0;
            // The handler is attached before update() so that the count includes the articles
            // found by that first update.
            summary.ArticleAdded += delegate { added++; };
            summary.update();

            Console.WriteLine("Member name: " + user.MemberName);
            Console.WriteLine("Status: " + user.UserStatus);
            Console.WriteLine("Messages posted: " + user.NumberMessagesPosted);
            Console.WriteLine("Articles posted: " + user.NumberArticlesPosted);
            Console.WriteLine("Biography: " + user.Biography);
            Console.WriteLine("Location: " + user.Location);
            Console.WriteLine("Job title: " + user.JobTitle);
            Console.WriteLine("Company: " + user.Company);
            // Only the date part is printed; any time of day is dropped.
            Console.WriteLine("Member since: " + user.MemberSince.ToString("yyyy-MM-dd"));
            Console.WriteLine("Homepage: " + user.Homepage);
            Console.WriteLine("Article comments: " + String.Join(" | ", user.ArticleComments));
            Console.WriteLine("Forum comments: " + String.Join(" | ", user.ForumComments));
            Console.WriteLine("Articles added: " + added);
            foreach (Article article in summary.Articles)
            {
                Console.WriteLine(article);
            }
        }
    }
}
