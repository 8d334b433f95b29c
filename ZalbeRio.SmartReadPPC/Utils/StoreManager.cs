/*
 * Saves one feed and its posts to an RSS 2.0 XML file named after the feed id, and reads such
 * files back. Store writes through feed.Serialize, either on the calling thread or on a new thread
 * that then reports FeedStored to the owning form. RestorePosts parses the file on a new thread,
 * passes each post to the form's PostRestored and then reports completion with AllPostsRestored.
 * Form calls go through ControlInvoker, which runs them on the UI thread and makes the worker wait
 * for each one. The static RestorePostsFromCache parses the same format into a fresh feed with no
 * form involved, and exceptions raised while serializing or parsing are caught here rather than
 * passed to the caller.
 */
using System;
using System.Xml;
using System.IO;
using ZalbeRio.NewsGatorAPI;
using System.Windows.Forms;
using System.Threading;

namespace ZalbeRio.SmartReadPPC.Utils
{
    public class StoreManager
    {
        /// <summary>
        /// Form that receives the callbacks; it is cast to FrmHome when storing and to FrmFeedItems
        /// when restoring, so its type must match the method used. When null, no callback is made.
        /// </summary>
        Form parent;
        /// <summary>
        /// Feed that Store serializes and that the instance RestorePostsFromCache fills with
        /// channel fields.
        /// </summary>
        ngFeed feed;
        int feedId;
        Settings settings;
        /// <summary>
        /// Full path of the XML file read and written by the instance methods.
        /// </summary>
        string feedFile;
        /// <summary>
        /// Created only when parent is non-null, which is why every use is guarded by a parent
        /// check.
        /// </summary>
        ControlInvoker controlInvoker;
        /// <summary>
        /// Constructor 
        /// </summary>
        public StoreManager(Form parent, ref ngFeed feed, int feedId, string feedFileFolder)
        {
            this.parent = parent;
            this.feed = feed;
            this.feedId = feedId;
            // Folder plus id: folder "\Storage\Feeds" and id 42 give "\Storage\Feeds\42.xml"; the
            // static RestorePostsFromCache builds the path the same way.
            this.feedFile = feedFileFolder + "\\" + feedId.ToString() + ".xml";
            if (parent != null)
                controlInvoker = new ControlInvoker(this.parent);
        }
        /// <summary>
        /// This constructor is called to fetch the posts from disk and restore them
        /// </summary>
        /// <param name="feed"></param>
        /// <param name="feedFile"></param>
        public StoreManager(ngFeed feed, string feedFile)
        {
            // Used without a form: parent and controlInvoker stay null, so no callbacks are made,
            // and feedFile is taken as a complete path rather than built from the id. feed must be
            // non-null because its Id is read next.
            this.feed = feed;
            this.feedId = feed.Id;
            this.feedFile = feedFile;
        }
        /// <summary>
        /// With useBackgroundThread the write runs on StatePeristenceWorker and the form receives
        /// FeedStored when it ends; otherwise it runs here and returns with no callback.
        /// </summary>
        public void Store(bool useBackgroundThread)
        {
            if (useBackgroundThread)
            {
                try
                {
                    Thread storeThread = new Thread(StatePeristenceWorker);
                    storeThread.Start();
                }
                catch (Exception)
                {
                    // Starting the thread failed and nothing was written, yet the form still
                    // receives FeedStored with the feed.
                    if(parent != null)
                        controlInvoker.Invoke(new MethodCallInvoker(((FrmHome)parent).FeedStored), new object[] { this.feed });
                }
            }
            else
            {
                XmlTextWriter xmlWriter = null;
                try
                {
                    // XmlTextWriter creates or overwrites the file; if this throws, xmlWriter
                    // stays null and the finally block writes nothing.
                    xmlWriter = new XmlTextWriter(feedFile, System.Text.Encoding.UTF8);

                    xmlWriter.WriteStartDocument();

                    xmlWriter.WriteStartElement("rss");

                    xmlWriter.WriteAttributeString("version", "2.0");

                    // Declares the ng prefix; the readers below match names such as NG:ID and
                    // NG:POSTID through this prefix, so it must stay ng.
                    xmlWriter.WriteAttributeString("xmlns", "ng", null, "http://newsgator.com/schema/opml");

                    // Everything after the rss start tag comes from feed.Serialize; an exception
                    // from it is swallowed below.
                    feed.Serialize(ref xmlWriter);
                }
                catch (Exception)
                { }
                finally
                {
                    if (xmlWriter != null)
                    {
                        // WriteEndElement and WriteEndDocument together close whatever elements
                        // are still open, so even after a failed Serialize the file ends as
                        // complete XML holding what had been written.
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndDocument();
                        xmlWriter.Flush();
                        xmlWriter.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the thread started by Store; it performs the same write as the synchronous
        /// branch and then sends the FeedStored callback.
        /// </summary>
        void StatePeristenceWorker()
        {
            XmlTextWriter xmlWriter = null;
            try
            {
                xmlWriter = new XmlTextWriter(feedFile, System.Text.Encoding.UTF8);

                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement("rss");

                xmlWriter.WriteAttributeString("version", "2.0");

                xmlWriter.WriteAttributeString("xmlns", "ng", null, "http://newsgator.com/schema/opml");

                feed.Serialize(ref xmlWriter);
            }
            catch (Exception)
            { }
            finally
            {
                if (xmlWriter != null)
                {
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
            }
            // Reached whether or not the write succeeded, since errors above are swallowed;
            // ControlInvoker blocks this thread until the UI thread has run FeedStored.
            if (parent != null)
                controlInvoker.Invoke(new MethodCallInvoker(((FrmHome)parent).FeedStored), new object[] { this.feed });
        }
        /// <summary>
        /// Parsing happens on a new thread running the private RestorePostsFromCache; this method
        /// returns at once, and results arrive through the form's PostRestored and
        /// AllPostsRestored.
        /// </summary>
        public void RestorePosts()
        {

            try
            {
                Thread storeThread = new Thread(RestorePostsFromCache);
                storeThread.Start();
            }
            catch (Exception)
            {
                // Only when the thread could not be started; here the form receives a two-element
                // array, the feed id then false, while the worker sends only the flag.
                if(parent != null)
                    controlInvoker.Invoke(new MethodCallInvoker(((FrmFeedItems)parent).AllPostsRestored), new object[]{this.feedId, false});
            }
        }
        /// <summary>
        /// Returns a new ngFeed: a missing file leaves it as constructed with no items, and a parse
        /// error returns whatever was read up to that point.
        /// </summary>
        public static ngFeed RestorePostsFromCache(string feedFileFolder, int feedId)
        {
            System.IO.StreamReader reader = null;
            XmlTextReader rssReader = null;
            string feedFile = feedFileFolder + "\\" + feedId.ToString() + ".xml";
            ngFeed feed = new ngFeed();
            try
            {
                if (File.Exists(feedFile))
                {
                    reader = new StreamReader(feedFile);
                    rssReader = new XmlTextReader(reader);
                    rssReader.XmlResolver = null;

                    while (rssReader.Read())
                    {
                        // Names are compared upper-cased, so channel, Channel and CHANNEL all
                        // match; prefixed names compare the whole qualified name, e.g. ng:postId
                        // becomes NG:POSTID.
                        if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "CHANNEL")
                        {

                            // This inner loop reads to the end of the document rather than
                            // stopping at the channel's end tag, so elements after the channel are
                            // still examined.
                            while (rssReader.Read())
                            {

                                // title, link and description met here belong to the channel,
                                // because those inside an item are consumed by the item loop
                                // below.
                                if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "TITLE")
                                {
                                    feed.Title = rssReader.ReadString();
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:ID")
                                {
                                    // Convert.ToInt32 throws on non-numeric text, which ends the
                                    // whole parse through the outer catch.
                                    feed.Id = Convert.ToInt32(rssReader.ReadString());
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:FOLDERID")
                                {
                                    feed.FolderID = Convert.ToInt32(rssReader.ReadString());
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "DESCRIPTION")
                                {
                                    feed.Description = rssReader.ReadString();
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "LINK")
                                {
                                    feed.Link = rssReader.ReadString();
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "ITEM")
                                {
                                    // Fields are filled as their elements appear; the item is
                                    // added only when its end tag is reached, so an item cut short
                                    // by an error or end of file is dropped.
                                    ZalbeRio.PodcastControl.RSS.FeedItem item = new ZalbeRio.PodcastControl.RSS.FeedItem();
                                    while (rssReader.Read())
                                    {
                                        if (rssReader.NodeType == XmlNodeType.EndElement && rssReader.Name.ToUpper() == "ITEM")
                                        {
                                            feed.Items.Add(item);
                                            break;
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "TITLE")
                                        {
                                            item.Title = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "LINK")
                                        {
                                            item.Link = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "DESCRIPTION")
                                        {
                                            item.Description = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "PUBDATE")
                                        {
                                            // The PubDate conversion, like Read and Clipped below,
                                            // is not guarded, so bad text here stops the parse
                                            // with this item unsaved.
                                            item.PubDate = Convert.ToDateTime(rssReader.ReadString());
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:POSTID")
                                        {
                                            item.Id = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:READ")
                                        {
                                            item.Read = Convert.ToBoolean(rssReader.ReadString());
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:CLIPPED")
                                        {
                                            item.Clipped = Convert.ToBoolean(rssReader.ReadString());
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "AUTHOR")
                                        {
                                            item.Author = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:AVGRATING")
                                        {
                                            try
                                            {
                                                decimal avgRating = Convert.ToDecimal(rssReader.ReadString());
                                                // Only positive ratings are kept: 3.456 becomes
                                                // 3.46, while 0 or a negative value leaves NGRating
                                                // untouched. Math.Round rounds midpoints to even, so
                                                // 2.345 gives 2.34.
                                                if (avgRating > 0)
                                                {
                                                    avgRating = Math.Round(avgRating, 2);
                                                    item.NGRating = avgRating.ToString();
                                                }
                                            }
                                            catch
                                            {
                                                // A rating that cannot be parsed is skipped and
                                                // reading of the item continues.
                                                continue;
                                            }
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {              
                // Closed whether or not parsing succeeded; the reader first, then the stream under
                // it.
                if (rssReader != null)
                    rssReader.Close();
                if (reader != null)
                    reader.Close();
            }
            return feed;
        }
        /// <summary>
        /// Parses feedFile into this.feed's channel fields, but hands each item to the form instead
        /// of adding it to feed.Items; it reports AllPostsRestored with true at the end, or with
        /// false if parsing failed.
        /// </summary>
        private void RestorePostsFromCache()
        {
            System.IO.StreamReader reader = null;
            XmlTextReader rssReader = null;
            // Stays true when the file does not exist, so a missing cache reports success with no
            // posts.
            bool restored = true;

            try
            {
                if (File.Exists(this.feedFile))
                {
                    reader = new StreamReader(this.feedFile);
                    rssReader = new XmlTextReader(reader);
                    rssReader.XmlResolver = null;

                    while (rssReader.Read())
                    {
                        if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "CHANNEL")
                        {

                            while (rssReader.Read())
                            {

                                if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "TITLE")
                                {
                                    this.feed.Title = rssReader.ReadString();
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:ID")
                                {
                                    this.feed.Id = Convert.ToInt32(rssReader.ReadString());
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:FOLDERID")
                                {
                                    this.feed.FolderID = Convert.ToInt32(rssReader.ReadString());
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "DESCRIPTION")
                                {
                                    this.feed.Description = rssReader.ReadString();
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "LINK")
                                {
                                    this.feed.Link = rssReader.ReadString();
                                }
                                else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "ITEM")
                                {
                                    ZalbeRio.PodcastControl.RSS.FeedItem item = new ZalbeRio.PodcastControl.RSS.FeedItem();
                                    while (rssReader.Read())
                                    {
                                        if (rssReader.NodeType == XmlNodeType.EndElement && rssReader.Name.ToUpper() == "ITEM")
                                        {
                                            // Each finished post goes to PostRestored on the UI
                                            // thread in file order, and ControlInvoker waits for
                                            // the form to handle it before reading resumes.
                                            // Without a form the item is discarded.
                                            if (this.parent != null)
                                            {
                                                controlInvoker.Invoke(new MethodCallInvoker(((FrmFeedItems)this.parent).PostRestored), new object[] { item, true });
                                                break;
                                            }
                                            else
                                                break;
                                                
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "TITLE")
                                        {
                                            item.Title = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "LINK")
                                        {
                                            item.Link = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "DESCRIPTION")
                                        {
                                            item.Description = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "PUBDATE")
                                        {
                                            // An unparseable date or flag here throws out of all
                                            // loops, so posts already sent stay with the form and
                                            // this one is lost.
                                            item.PubDate = Convert.ToDateTime(rssReader.ReadString());
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:POSTID")
                                        {
                                            item.Id = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:READ")
                                        {
                                            item.Read = Convert.ToBoolean(rssReader.ReadString());
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:CLIPPED")
                                        {
                                            item.Clipped = Convert.ToBoolean(rssReader.ReadString());
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "AUTHOR")
                                        {
                                            item.Author = rssReader.ReadString();
                                        }
                                        else if (rssReader.NodeType == XmlNodeType.Element && rssReader.Name.ToUpper() == "NG:AVGRATING")
                                        {
                                            try
                                            {
                                                decimal avgRating = Convert.ToDecimal(rssReader.ReadString());
                                                // Same rating rule as the static parser: positive
                                                // values only, rounded to two places.
                                                if (avgRating > 0)
                                                {
                                                    avgRating = Math.Round(avgRating, 2);
                                                    item.NGRating = avgRating.ToString();
                                                }
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
            }
            catch (Exception)
            {
                // On a parse failure the form is told false here, and the finally block below
                // does not tell it true.
                restored = false;
                if(parent != null)
                    controlInvoker.Invoke(new MethodCallInvoker(((FrmFeedItems)this.parent).AllPostsRestored), new object[] { false});
            }
            finally
            {              
                if (rssReader != null)
                    rssReader.Close();
                if (reader != null)
                    reader.Close();
                // Errors thrown by the form's handlers stay inside ControlInvoker, so they neither
                // stop the parse nor turn this into a false result.
                if(parent != null && restored)
                    controlInvoker.Invoke(new MethodCallInvoker(((FrmFeedItems)this.parent).AllPostsRestored), new object[]{true});
            }
        }


    }
}
