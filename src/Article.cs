using System;

namespace MelbeLio.Net.CodeProject
{
    /// <summary>
    /// Represents an article on the code project and the associated data available on the site
    /// </summary>
    public class Article
    {
        /// <summary>
        /// Fires when the TitleChanges
        /// </summary>
        public event TitleChangedEventDelegate TitleChanged;
        /// <summary>
        /// Fires when the DescriptionChanges
        /// </summary>
        public event DescriptionChangedEventDelegate DescriptionChanged;
        /// <summary>
        /// Fires when the LinkChanges
        /// </summary>
        public event LinkChangedEventDelegate LinkChanged;
        /// <summary>
        /// Fires when the LastUpdatedChanges
        /// </summary>
        public event LastUpdatedChangedEventDelegate LastUpdatedChanged;
        /// <summary>
        /// Fires when the PageViewsChanges
        /// </summary>
        public event PageViewsChangedEventDelegate PageViewsChanged;
        /// <summary>
        /// Fires when the RatingChanges
        /// </summary>
        public event RatingChangedEventDelegate RatingChanged;
        /// <summary>
        /// Fires when the VotesChanges
        /// </summary>
        public event VotesChangedEventDelegate VotesChanged;
        /// <summary>
        /// Fires when the PopularityChanges
        /// </summary>
        public event PopularityChangedEventDelegate PopularityChanged;

        /// <summary>
        /// Represents a method which will handle the TitleChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void TitleChangedEventDelegate(Object sender, String value);
        /// <summary>
        /// Represents a method which will handle the DescriptionChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void DescriptionChangedEventDelegate(Object sender, String value);
        /// <summary>
        /// Represents a method which will handle the LinkChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void LinkChangedEventDelegate(Object sender, String value);
        /// <summary>
        /// Represents a method which will handle the LastUpdatedChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void LastUpdatedChangedEventDelegate(Object sender, DateTime value);
        /// <summary>
        /// Represents a method which will handle the PageViewsChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void PageViewsChangedEventDelegate(Object sender, int value);
        /// <summary>
        /// Represents a method which will handle the RatingChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void RatingChangedEventDelegate(Object sender, double value);
        /// <summary>
        /// Represents a method which will handle the VotesChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void VotesChangedEventDelegate(Object sender, int value);
        /// <summary>
        /// Represents a method which will handle the PopularityChanged event
        /// </summary>
        /// <param name="sender">The article which fired the event</param>
        /// <param name="value">The value which changed</param>
        public delegate void PopularityChangedEventDelegate(Object sender, double value);

        /// <summary>
        /// The article's title
        /// </summary>
        private String title = "";
        /// <summary>
        /// The article's description
        /// </summary>
        private String description = "";
        /// <summary>
        /// The article's link
        /// </summary>
        private String link = "";
        /// <summary>
        /// The date/time the article was last updated
        /// </summary>
        private DateTime lastUpdated = new DateTime();
        /// <summary>
        /// The number of page views this article has
        /// </summary>
        private int pageViews = int.MinValue;
        /// <summary>
        /// The article's rating
        /// </summary>
        private double rating = double.NaN;
        /// <summary>
        /// The votes the article has
        /// </summary>
        private int votes = int.MinValue;
        /// <summary>
        /// The popularity of the article
        /// </summary>
        private double popularity = Double.NaN;

        /// <summary>
        /// An internal constructor used to disable public creation of instances of this class
        /// </summary>
        internal Article()
        {
        }

        /// <summary>
        /// The article's title
        /// </summary>
        public String Title
        {
            // Title changes only in the update loop, because articles are stored by title. A
            // change here would fire only when the title's case or content changes.
            get { return title; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                // String inequality compares values, not references, so a newly parsed but
                // identical title raises no event.
                if (value != title)
                {
                    changed = true;
                }
                title = value;
                //fire the event
                if (TitleChanged != null && changed)
                {
                    TitleChanged(this, title);
                }
            }
        }

        /// <summary>
        /// The article's description
        /// </summary>
        public String Description
        {
            get { return description; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                if (value != description)
                {
                    changed = true;
                }
                description = value;
                //fire the event
                if (DescriptionChanged != null && changed)
                {
                    DescriptionChanged(this, description);
                }
            }
        }

        /// <summary>
        /// The article's link
        /// </summary>
        public String Link
        {
            get { return link; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                if (value != link)
                {
                    changed = true;
                }
                link = value;
                //fire the event
                if (LinkChanged != null && changed)
                {
                    LinkChanged(this, link);
                }
            }
        }

        /// <summary>
        /// The date/time the article was last updated
        /// </summary>
        public DateTime LastUpdated
        {
            get { return lastUpdated; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                if (value != lastUpdated)
                {
                    changed = true;
                }
                lastUpdated = value;
                //fire the event
                if (LastUpdatedChanged != null && changed)
                {
                    LastUpdatedChanged(this, lastUpdated);
                }
            }
        }

        /// <summary>
        /// The number of page views this article has
        /// </summary>
        public int PageViews
        {
            get { return pageViews; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                if (value != pageViews)
                {
                    changed = true;
                }
                // int.MinValue means the page views were not parsed in the latest update, so
                // handlers can receive it as a value.
                pageViews = value;
                //fire the event
                if (PageViewsChanged != null && changed)
                {
                    PageViewsChanged(this, pageViews);
                }
            }
        }

        /// <summary>
        /// The article's rating
        /// </summary>
        public double Rating
        {
            get { return rating; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                // Equals holds NaN equal to NaN, so an unparsed rating is no change.
                if (!value.Equals(rating))
                {
                    changed = true;
                }
                rating = value;
                //fire the event
                if (RatingChanged != null && changed)
                {
                    RatingChanged(this, rating);
                }
            }
        }

        /// <summary>
        /// The votes the article has
        /// </summary>
        public int Votes
        {
            get { return votes; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                if (value != votes)
                {
                    changed = true;
                }
                votes = value;
                //fire the event
                if (VotesChanged != null && changed)
                {
                    VotesChanged(this, votes);
                }
            }
        }

        /// <summary>
        /// The popularity of the article
        /// </summary>
        public double Popularity
        {
            get { return popularity; }
            internal set
            {
                //set a flag to check if this changed
                bool changed = false;
                // Same as Rating: a NaN popularity is no change.
                if (!value.Equals(popularity))
                {
                    changed = true;
                }
                popularity = value;
                //fire the event
                if (PopularityChanged != null && changed)
                {
                    PopularityChanged(this, popularity);
                }
            }
        }

        /// <summary>
        /// Gets a string representation of this object
        /// </summary>
        /// <returns>The string representation of the object</returns>
        public override String ToString()
        {
            // Unset fields appear as their defaults: int.MinValue, NaN and 1/1/0001.
            return "[" + Title + ", " + Description + ", " + Link + ", " + LastUpdated + ", " + PageViews + ", " + Rating + ", " + Votes + ", " + Popularity + "]";
        }
    }
}
