using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.IO;
using System.Globalization;

namespace MelbeLio.Net.CodeProject
{
    /// <summary>
    /// This class fetches information about the articles that a given user
    /// has published to the Code Project.
    /// </summary>
    public class ArticlesSummary
    {
        /// <summary>
        /// Fires when an article is added to the summary.
        /// </summary>
        public event ArticleAddedEventDelegate ArticleAdded;
        /// <summary>
        /// Represents a method which handles the ArticleAdded event.
        /// </summary>
        /// <param name="sender">The summary which fired the ArticleAdded event</param>
        /// <param name="article">The article that was just added to the summary</param>
        public delegate void ArticleAddedEventDelegate(Object sender, Article article);

        /// <summary>
        /// The user ID associated with this summary
        /// </summary>
        private String userID = null;
        /// <summary>
        /// The thread that is running autoUpdate
        /// </summary>
        private Thread updateThread = null;
        /// <summary>
        /// How often to auto update
        /// </summary>
        private TimeSpan updateInterval = new TimeSpan(0, 1, 0);
        /// <summary>
        /// The articles associated with this summary
        /// </summary>
        private Dictionary<String, Article> articles = new Dictionary<string, Article>();

        /// <summary>
        /// Constructs an article summary object, initializes the ID field to "userID".
        /// </summary>
        /// <param name="userID">The userID of the member to track</param>
        public ArticlesSummary(String userID)
        {
            // The ID is appended to the member articles page query unchanged, so it is never
            // checked or encoded here.
            this.userID = userID;
        }

        /// <summary>
        /// Gets the userID
        /// </summary>
        public String UserID
        {
            get { return userID; }
        }

        /// <summary>
        /// Gets/Sets the updateInterval
        /// </summary>
        public TimeSpan UpdateInterval
        {
            get { return updateInterval; }
            set { updateInterval = value; }
        }

        /// <summary>
        /// Gets/Sets whether or not this object is set to auto update
        /// </summary>
        public bool AutoUpdate
        {
            // A background refresh counts as running exactly when a thread object is held, so this
            // getter also controls the worker loop.
            get
            {
                return updateThread != null;
            }

            set
            {
                // Turning the flag on while a thread already exists does nothing, so only one
                // update thread runs per summary.
                if (value && !AutoUpdate)
                {
                    // The loop checks AutoUpdate before each pass, so setting the field to null is
                    // what ends it. The sleep comes first, so the first refresh happens one
                    // interval after starting, not at once.
                    updateThread = new Thread(new ThreadStart(delegate
                    {
                        //keep looping while this auto update flag is true
                        while (AutoUpdate)
                        {
                            // Any failure in a pass is swallowed so that one bad fetch does not
                            // end the background thread.
                            try
                            {
                                //sleep for the update interval time
                                Thread.Sleep(UpdateInterval);
                                //now update
                                update();
                            }
                            catch (Exception) { }
                        }
                    }));
                    // Setting UpdateInterval while the thread runs takes effect from the next
                    // sleep.
                    updateThread.Name = "Code Project Articles Summary Update Thread";
                    // A background thread, so that it does not keep the process alive on exit.
                    updateThread.IsBackground = true;
                    updateThread.Start();
                }
                else if (!value && AutoUpdate)
                {
                    // The thread may be blocked in Sleep or in a web request when it is stopped.
                    // The field is cleared before the interrupt wakes it, so the loop sees
                    // AutoUpdate false and ends without another update.
                    Thread thread = updateThread;
                    updateThread = null;
                    thread.Interrupt();
                }
            }
        }

        /// <summary>
        /// Gets the articles
        /// </summary>
        public List<Article> Articles
        {
            // Returns a new list on each call, so changing it does not change the summary. The
            // Article objects inside are the same live instances that the updates modify.
            get
            {
                //build a list of articles
                List<Article> list = new List<Article>();
                // Locked, as the auto-update thread may add an article meanwhile.
                lock (articles)
                {
                    foreach (Article article in articles.Values)
                    {
                        list.Add(article);
                    }
                }

                return list;
            }
        }
        
        /// <summary>
        /// Tells this object to fetch the latest article information from the code project.
        /// </summary>
        public void update()
        {
            // Uses the runtime's default proxy, and the success result is discarded.
            update(null);
        }

        /// <summary>
        /// Tells this object to fetch the latest article information from the code project.
        /// </summary>
        /// <param name="proxy">The proxy to use when opening the connection. Can be null.</param>
        /// <returns>True on success, false on failure</returns>
        public bool update(WebProxy proxy)
        {
            // Every failure is turned into a false return, whether network, stream or parse.
            // Articles parsed before the failure stay updated.
            try
            {
                //build a web client object to use to fetch the data
                using WebClient client = new WebClient();
                if (proxy != null)
                {
                    client.Proxy = proxy;
                }

                //open a stream the to article page
                using Stream stream = client.OpenRead("http://www.codeproject.com/script/Articles/MemberArticles.aspx?amid=" + UserID);
                // The page is read line by line, so the parsing relies on each marker sitting on
                // its own line of the HTML.
                using StreamReader reader = new StreamReader(stream);
                while (!reader.EndOfStream)
                {
                    //read the next line
                    String line = reader.ReadLine().Trim();

                    //does this start an article block?
                    if (line.StartsWith("<span id=\"ctl00_MC_AR_ct") && line.EndsWith("_MAS\">"))
                    {
                        //build a list to hold the lines in this block
                        List<String> data = new List<String>();

                        //read the next line
                        line = reader.ReadLine().Trim();

                        //loop the next lines and eat the entire block
                        while (!reader.EndOfStream && !line.Equals("</span>"))
                        {
                            //add the current line to the buffer
                            data.Add(line);

                            //read the next line
                            line = reader.ReadLine().Trim();
                        }

                        //now parse the block
                        parseArticle(data);
                    }
                }//end publications loop

                // True means the page was read to the end. Zero articles found still counts as
                // success.
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Parses an article from a list of text lines from the article summary page 
        /// and creates a new article object for it
        /// </summary>
        /// <param name="data">A list of strings representing one article block</param>
        private void parseArticle(List<String> data)
        {
            //get the fist data element and split it at the < and >
            String[] blocks = data[0].Split(new char[] { '<', '>' });
            //the 5th block is the title, split the 4th block at the "
            String title = blocks[4];
            // The title comes from the text after the opening anchor tag. The link comes from the
            // fourth quote-delimited piece, which is the second quoted attribute value inside that
            // tag.
            blocks = blocks[3].Split('"');
            //get the 4th block and that is the link
            String link = blocks[3];

            //get the last line
            String description = data[data.Count - 1];
            //split it at the < and >
            blocks = description.Split(new char[] { '<', '>' });
            //the 3rd block is the description
            description = blocks[2];

            // Each field keeps its default if its line is missing or fails to parse:
            // DateTime.MinValue, int.MinValue for counts, and NaN for decimals.
            DateTime lastUpdated = new DateTime();
            int pageViews = int.MinValue;
            double rating = double.NaN;
            int votes = int.MinValue;
            double popularity = double.NaN;

            //look through all lines
            for (int i = 0; i < data.Count; i++)
            {
                //if the line starts with the last updated text then parse the last uptaded time
                if (data[i].StartsWith("Last Updated: "))
                {
                    try
                    {
                        // Removes the label and non-breaking-space entities before parsing, for
                        // example "Last Updated: 3 Jan 2008&nbsp;" becomes "3 Jan 2008". Parsing
                        // uses the current culture.
                        lastUpdated = DateTime.Parse(data[i].Replace("Last Updated: ", "").Replace("&nbsp;", ""));
                    }
                    catch (Exception) { }
                }
                //if the line starts with the page views text then parse the page views
                else if (data[i].StartsWith("Page Views: "))
                {
                    try
                    {
                        // Thousands separators are removed, so "Page Views: 12,345" becomes 12345.
                        pageViews = int.Parse(data[i].Replace("Page Views: ", "").Replace("&nbsp;", "").Replace(",", ""));
                    }
                    catch (Exception) { }
                }
                //if the line starts with the rating text then parse the rating
                else if (data[i].StartsWith("Rating: "))
                {
                    try
                    {
                        // Only the value before " / 5" is kept, so "Rating: 4.5 / 5" becomes 4.5,
                        // whatever the current culture's decimal separator.
                        rating = double.Parse(data[i].Replace("Rating: ", "").Replace("&nbsp;", "").Replace(" / 5", ""), CultureInfo.InvariantCulture);
                    }
                    catch (Exception) { }
                }
                //if the line starts with the votes text then parse the votes
                else if (data[i].StartsWith("Votes: "))
                {
                    try
                    {
                        votes = int.Parse(data[i].Replace("Votes: ", "").Replace("&nbsp;", ""));
                    }
                    catch (Exception) { }
                }
                //if the line starts with the popularity text then parse the popularity
                else if (data[i].StartsWith("Popularity: "))
                {
                    try
                    {
                        popularity = double.Parse(data[i].Replace("Popularity: ", "").Replace("&nbsp;", ""), CultureInfo.InvariantCulture);
                    }
                    catch (Exception) { }
                }
            }//end line loop

            //see if we have an aritcle with this name
            if (!articles.ContainsKey(title))
            {
                //add a new article
                lock (articles)
                {
                    articles.Add(title, new Article());
                }
                //see if the callback has a handler
                if (ArticleAdded != null)
                {
                    //fire the event
                    ArticleAdded(this, articles[title]);
                }
            }
            //get the article object
            Article obj = articles[title];
            //set the fields in the article
            obj.Title = title;
            // Articles are keyed by title, so two articles with the same title share one object,
            // and a renamed article appears as a new entry. Entries are never removed.
            obj.Link = link;
            obj.Description = description;
            obj.LastUpdated = lastUpdated;
            obj.PageViews = pageViews;
            obj.Rating = rating;
            obj.Votes = votes;
            obj.Popularity = popularity;
        }



    }//end class

}
