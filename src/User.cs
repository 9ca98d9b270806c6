using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace MelbeLio.Net.CodeProject
{
    /// <summary>
    /// This class represents a user object for the Code Project.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Fires when the MemberName changes
        /// </summary>
        public event MemberNameChangedEventDelegate MemberNameChanged;
        /// <summary>
        /// Fires when the UserStatus changes
        /// </summary>
        public event UserStatusChangedEventDelegate UserStatusChanged;
        /// <summary>
        /// Fires when the NumberMessagesPosted changes
        /// </summary>
        public event NumberMessagesPostedChangedEventDelegate NumberMessagesPostedChanged;
        /// <summary>
        /// Fires when the NumberArticlesPosted changes
        /// </summary>
        public event NumberArticlesPostedChangedEventDelegate NumberArticlesPostedChanged;
        /// <summary>
        /// Fires when the Biography changes
        /// </summary>
        public event BiographyChangedEventDelegate BiographyChanged;
        /// <summary>
        /// Fires when the Location changes
        /// </summary>
        public event LocationChangedEventDelegate LocationChanged;
        /// <summary>
        /// Fires when the JobTitle changes
        /// </summary>
        public event JobTitleChangedEventDelegate JobTitleChanged;
        /// <summary>
        /// Fires when the Company changes
        /// </summary>
        public event CompanyChangedEventDelegate CompanyChanged;
        /// <summary>
        /// Fires when the MemberSince changes
        /// </summary>
        public event MemberSinceChangedEventDelegate MemberSinceChanged;
        /// <summary>
        /// Fires when the Homepage changes
        /// </summary>
        public event HomepageChangedEventDelegate HomepageChanged;

        /// <summary>
        /// Represents a method to handle MemeberNameChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void MemberNameChangedEventDelegate(object sender, String value);
        /// <summary>
        /// Represents a method to handle UserStatusChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void UserStatusChangedEventDelegate(object sender, Status value);
        /// <summary>
        /// Represents a method to handle NumberMessagesPostedChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void NumberMessagesPostedChangedEventDelegate(object sender, int value);
        /// <summary>
        /// Represents a method to handle NumberArticlesPostedChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void NumberArticlesPostedChangedEventDelegate(object sender, int value);
        /// <summary>
        /// Represents a method to handle BiographyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void BiographyChangedEventDelegate(object sender, String value);
        /// <summary>
        /// Represents a method to handle LocationChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void LocationChangedEventDelegate(object sender, String value);
        /// <summary>
        /// Represents a method to handle JobTitleChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void JobTitleChangedEventDelegate(object sender, String value);
        /// <summary>
        /// Represents a method to handle CompanyChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void CompanyChangedEventDelegate(object sender, String value);
        /// <summary>
        /// Represents a method to handle MemberSinceChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void MemberSinceChangedEventDelegate(object sender, DateTime value);
        /// <summary>
        /// Represents a method to handle HomepageChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        public delegate void HomepageChangedEventDelegate(object sender, String value);

        /// <summary>
        /// Represents the status of a CodeProject user
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Indicates that this user has bronze status
            /// </summary>
            Bronze, 
            /// <summary>
            /// Indicates that this user has silver status
            /// </summary>
            Silver, 
            /// <summary>
            /// Indicates that this user has gold status
            /// </summary>
            Gold, 
            /// <summary>
            /// Indicates that this user has platinum status
            /// </summary>
            Platinum,
            /// <summary>
            /// Indicates that this user has no status, or that it has not been parsed
            /// </summary>
            Unset
        };

        /// <summary>
        /// The userID for this CodeProject user
        /// </summary>
        private String userID = null;
        /// <summary>
        /// The member name
        /// </summary>
        private String memberName = null;
        /// <summary>
        /// The users status
        /// </summary>
        private Status status = Status.Unset;
        /// <summary>
        /// The number of messages the user has posted
        /// </summary>
        private int numberMessages = -1;
        /// <summary>
        /// The number of articles the user has posted
        /// </summary>
        private int numberArticles = -1;
        /// <summary>
        /// The user's biography
        /// </summary>
        private String biography = null;
        /// <summary>
        /// The user's location
        /// </summary>
        private String location = null;
        /// <summary>
        /// The user's job title
        /// </summary>
        private String jobTitle = null;
        /// <summary>
        /// The user's company
        /// </summary>
        private String company = null;
        /// <summary>
        /// The user's homepage
        /// </summary>
        private String homepage = null;
        /// <summary>
        /// The date/time this user became a code project member
        /// </summary>
        private DateTime memberSince = new DateTime(1, 1, 1);
        /// <summary>
        /// the list of names for the articles this user has commented on
        /// </summary>
        private List<String> articleCommentNames = new List<string>();
        /// <summary>
        /// the list of names for the forums this user has commented on
        /// </summary>
        private List<String> forumCommentNames = new List<string>();

        /// <summary>
        /// Constructs a user object using the given userID
        /// </summary>
        /// <param name="userID">The code project userID to build for</param>
        public User(String userID)
        {
            //set the userID
            this.userID = userID;

            //parse the member page
            parseMemberPage();

            //get the comment list
            parseNextCommentPage(1);
        }

        /// <summary>
        /// Recursively navigates the pager, parsing each page looking for entries 
        /// </summary>
        /// <param name="index"></param>
        private void parseNextCommentPage(int index)
        {
            // All errors end the walk quietly. Names collected from earlier pages are kept, and
            // later pages are skipped.
            try
            {
                //build a web client object to use
                using WebClient client = new WebClient();
                //open a connection to the comments page
                using Stream stream = client.OpenRead("http://www.codeproject.com/script/Forums/LatestComments.aspx?fmid=" + userID + "&pgnumpager=" + index);
                // One request is made per page, and the method calls itself until a page has no
                // "Next</a>" link, so the recursion depth equals the page count.
                using StreamReader reader = new StreamReader(stream);
                //flag to determin if we have a next page
                bool moreEntries = false;
                while (!reader.EndOfStream)
                {
                    //read the next line
                    String line = reader.ReadLine().Trim();

                    // see if we have another page
                    if (line.Contains("Next</a>"))
                    {
                        // The page is still read to the end before moving on, so every entry on it
                        // is collected first.
                        moreEntries = true;
                    }
                    //see if this is an article name
                    else if (line.StartsWith("<div class=\"SmallText subdue\"><i>Article"))
                    {
                        //strip the markup to leave the name
                        line = line.Replace("<div class=\"SmallText subdue\"><i>Article ", "").Replace("\"", "");
                        //add the name if it is not in there allready
                        if (!articleCommentNames.Contains(line))
                        {
                            // Duplicate names are skipped, so each list holds distinct names in
                            // the order they were first seen.
                            articleCommentNames.Add(line);
                        }
                    }
                    //see if this is an comment
                    else if (line.StartsWith("<div class=\"SmallText subdue\"><i>"))
                    {
                        //now read the next line, we need to know if this is a forum comment or
                        // an article comment
                        String line2 = reader.ReadLine().Trim();

                        //strip the markup to leave the name
                        line = line.Replace("<div class=\"SmallText subdue\"><i>", "").Replace("\"", "");
                        //add the name if it is not in there allready
                        if (!articleCommentNames.Contains(line) && (line2.Contains("Article")))
                        {
                            // The kind of entry is decided by the following line. A name whose
                            // next line mentions neither Article, Page nor Forum goes into neither
                            // list. The extra read uses up that line, so it is not checked as a
                            // marker.
                            articleCommentNames.Add(line);
                        }
                        else if (!forumCommentNames.Contains(line) && (line2.Contains("Page") || line2.Contains("Forum")))
                        {
                            // Because of the else, a name already in the article list can still be
                            // added here if its next line mentions Page or Forum.
                            forumCommentNames.Add(line);
                        }
                    }
                }
                // This page's connection is closed before the next page is fetched.
                reader.Close();
                //see if we have more entries
                if (moreEntries)
                {
                    //move on to the next one
                    parseNextCommentPage(index + 1);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Parses the CodeProject member page
        /// </summary>
        private void parseMemberPage()
        {
            // A failure partway through leaves the fields parsed before it set. Every field
            // assigned through its property raises its change event if the value differs.
            try
            {
                //build a web client object to use
                using WebClient client = new WebClient();
                //open a connection to the member page
                using Stream stream = client.OpenRead("http://www.codeproject.com/script/Membership/Profiles.aspx?mid=" + userID);
                // Each marker is compared with the whole trimmed line, so the markup must match
                // exactly, including the double space in some cell tags.
                using StreamReader reader = new StreamReader(stream);
                while (!reader.EndOfStream)
                {
                    //read the next line
                    String line = reader.ReadLine().Trim();

                    //see if this is the member name
                    if (line.Equals("<h4><a name=\"1\"/></a>1.&nbsp;"))
                    {
                        //the member name is the next line, read it
                        MemberName = reader.ReadLine().Trim().Replace("</h4>" ,"");
                    }
                    //see if this is the line with the user status
                    else if (line.StartsWith("<b><span id=\"ctl00_MC_MR_ctl00_S\" class=\""))
                    {
                        //see if this is gold
                        if (line.Contains("Gold"))
                        {
                            // The checks run in the order Gold, Bronze, Silver, Platinum, and the
                            // first match wins. A class with none of these names resets the status
                            // to Unset.
                            UserStatus = Status.Gold;
                        }
                        //see if this is bronze
                        else if (line.Contains("Bronze"))
                        {
                            UserStatus = Status.Bronze;
                        }
                        //see if this is silver
                        else if (line.Contains("Silver"))
                        {
                            UserStatus = Status.Silver;
                        }
                        //see if this is platinum
                        else if (line.Contains("Platinum"))
                        {
                            UserStatus = Status.Platinum;
                        }
                        else
                        {
                            // This can fire UserStatusChanged when an earlier status is replaced.
                            UserStatus = Status.Unset;
                        }
                    }
                    //see if this is the Messages Posted entry
                    else if (line.EndsWith("Messages Posted</a></td>"))
                    {
                        //the next line will contain the value, read it
                        line = reader.ReadLine().Trim().Replace("<td class=\"SmallText\" align=\"left\">", "").Replace("</td>", "");
                        //the line should be the messages plus points, split them up
                        String[] split = line.Split(new string[]{" - "}, StringSplitOptions.RemoveEmptyEntries);
                        //if we have at least one element then the message count is at index 0
                        if (split.Length > 0)
                        {
                            try
                            {
                                // The count is the part before " - ", with its thousands separators
                                // removed, so "1,024 - 3,500" gives 1024.
                                NumberMessagesPosted = int.Parse(split[0].Replace(",", ""));
                            }
                            catch (Exception) { }
                        }
                    }
                    //see if this is the Articles Submitted entry
                    else if (line.EndsWith("Articles Submitted</a></td>"))
                    {
                        //the next line will contain the value, read it
                        line = reader.ReadLine().Trim().Replace("<td class=\"SmallText\" align=\"left\">", "").Replace("</td>", "");
                        //the line should be the arciles plus points, split them up
                        String[] split = line.Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
                        //if we have at least one element then the article count is at index 0
                        if (split.Length > 0)
                        {
                            try
                            {
                                // The same " - " split as for messages. A value that fails to
                                // parse keeps the previous count.
                                NumberArticlesPosted = int.Parse(split[0].Replace(",", ""));
                            }
                            catch (Exception) { }
                        }
                    }
                    //see if this starts the Biography entry
                    else if (line.Equals("<td class=\"SmallText\">Biography</td>"))
                    {
                        //the next line will contain the value, read it
                        Biography = reader.ReadLine().Trim().Replace("<td  class=\"SmallText\" align=\"left\" colspan=\"2\" width=\"100%\">", "").Replace("</td>", "").Replace("<br />", "\r\n");

                    }
                    //see if this is the Location entry
                    else if (line.StartsWith("<td  class=\"SmallText\" align=\"left\" colspan=\"2\"><img src=\"/script/Geo/Images/"))
                    {
                        //the location is element no 4
                        String[] split = line.Split(new char[] { '>', '<' });
                        // When the line is split at '<' and '>', the fourth piece is the text
                        // after the flag image tag.
                        Location = split[4].Trim();
                    }
                    //see if this starts the Job Title entry
                    else if (line.Equals("<td class=\"SmallText\">Job Title</td>"))
                    {
                        //the next line will contain the value, read it
                        JobTitle = reader.ReadLine().Trim().Replace("<td class=\"SmallText\" align=\"left\" colspan=\"2\">", "").Replace("</td>", "");
                    }
                    //see if this starts the Company entry
                    else if (line.Equals("<td class=\"SmallText\">Company</td>"))
                    {
                        //the next line will contain the value, read it
                        Company = reader.ReadLine().Trim().Replace("<td class=\"SmallText\" align=\"left\" colspan=\"2\">", "").Replace("</td>", "");
                    }
                    //see if this starts the Member since entry
                    else if (line.Equals("<td class=\"SmallText\">Member since</td>"))
                    {
                        //the value is on the second line after this one, read it
                        reader.ReadLine();
                        // The line after the label is skipped, and the date is on the one after
                        // that.
                        line = reader.ReadLine().Trim();
                        //split up the line
                        String[] split = line.Split(new char[] { ' ', ',', '<'});
                        // Month is 1 if no month name is found. The names are checked in calendar
                        // order, and the first one found in the line wins.
                        int month = 1;
                        if (line.Contains("January"))
                        {
                            month = 1;
                        }
                        else if (line.Contains("February"))
                        {
                            month = 2;
                        }
                        else if (line.Contains("March"))
                        {
                            month = 3;
                        }
                        else if (line.Contains("April"))
                        {
                            month = 4;
                        }
                        else if (line.Contains("May"))
                        {
                            month = 5;
                        }
                        else if (line.Contains("June"))
                        {
                            month = 6;
                        }
                        else if (line.Contains("July"))
                        {
                            month = 7;
                        }
                        else if (line.Contains("August"))
                        {
                            month = 8;
                        }
                        else if (line.Contains("September"))
                        {
                            month = 9;
                        }
                        else if (line.Contains("October"))
                        {
                            month = 10;
                        }
                        else if (line.Contains("November"))
                        {
                            month = 11;
                        }
                        else if (line.Contains("December"))
                        {
                            month = 12;
                        }
                        // Day and year are taken from fixed positions in the split. Empty pieces
                        // are kept, so separators such as ", " shift the indices. If parsing fails
                        // or the date is invalid, an exception is thrown and the rest of the page
                        // is skipped.
                        int year = Int32.Parse(split[5]);
                        int day = Int32.Parse(split[3]);

                        // A valid parse changes the value from its initial 1/1/0001, so
                        // MemberSinceChanged fires on the first parse.
                        MemberSince = new DateTime(year, month, day);

                    }
                    //see if this starts the Homepage entry
                    else if (line.Equals("<td class=\"SmallText\">Homepage</td>"))
                    {
                        //the next line will contain the value, read it
                        line = reader.ReadLine().Trim();
                        String[] split = line.Split(new char[] { '<', '>' });
                        // The fourth piece is the text between the opening and closing tags of the
                        // second tag on the line.
                        Homepage = split[4];
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Refreshes the data for this user.
        /// 
        /// NOTE: This method may take a long time to return, depending on the size of the user's forum/article 
        /// comment list. This is because we have no way to get the information that we need to refresh without 
        /// parsing the entire comment list.
        /// </summary>
        public void update()
        {
            // The comment pages are read again from page 1. Names only ever build up and are never
            // removed, so a name no longer shown still stays in the list.
            parseNextCommentPage(1);
            parseMemberPage();
        }

        /// <summary>
        /// Gets the articles which this user has commented on
        /// </summary>
        public List<String> ArticleComments
        {
            // Returns the internal list itself, so changes made by a caller affect this user.
            get { return articleCommentNames; }
        }

        /// <summary>
        /// Gets the forums which this user has commented on
        /// </summary>
        public List<String> ForumComments
        {
            get { return forumCommentNames; }
        }

        /// <summary>
        /// Gets the memberName
        /// </summary>
        public String MemberName
        {
            get { return memberName; }
            // The event fires only after the field is stored, so a handler reading the property
            // sees the new value. Setting the same value again raises nothing.
            internal set 
            {
                //set a flag to check if this changed
                bool changed = memberName != value;
                memberName = value;
                //fire the event
                if (changed && MemberNameChanged != null) MemberNameChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the userStatus
        /// </summary>
        public Status UserStatus
        {
            get { return status; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = status != value;
                status = value;
                //fire the event
                if (changed && UserStatusChanged != null) UserStatusChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the numberOfMessages
        /// </summary>
        public int NumberMessagesPosted
        {
            get { return numberMessages; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = numberMessages != value;
                numberMessages = value;
                //fire the event
                if (changed && NumberMessagesPostedChanged != null) NumberMessagesPostedChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the number of articles the user has posted
        /// </summary>
        public int NumberArticlesPosted
        {
            get { return numberArticles; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = numberArticles != value;
                numberArticles = value;
                //fire the event
                if (changed && NumberArticlesPostedChanged != null) NumberArticlesPostedChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the biography
        /// </summary>
        public String Biography
        {
            get { return biography; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = biography != value;
                biography = value;
                //fire the event
                if (changed && BiographyChanged != null) BiographyChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the location
        /// </summary>
        public String Location
        {
            get { return location; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = location != value;
                location = value;
                //fire the event
                if (changed && LocationChanged != null) LocationChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the job title
        /// </summary>
        public String JobTitle
        {
            get { return jobTitle; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = jobTitle != value;
                jobTitle = value;
                //fire the event
                if (changed && JobTitleChanged != null) JobTitleChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the company
        /// </summary>
        public String Company
        {
            get { return company; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = company != value;
                company = value;
                //fire the event
                if (changed && CompanyChanged != null) CompanyChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the memberSince
        /// </summary>
        public DateTime MemberSince
        {
            get { return memberSince; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = memberSince != value;
                memberSince = value;
                //fire the event
                if (changed && MemberSinceChanged != null) MemberSinceChanged(this, value);
            }
        }

        /// <summary>
        /// Gets the homepage
        /// </summary>
        public String Homepage
        {
            get { return homepage; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = homepage != value;
                homepage = value;
                //fire the event
                if (changed && HomepageChanged != null) HomepageChanged(this, value);
            }
        }

    }//end class
}
