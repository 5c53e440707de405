/*
 * Turns a JSON array of comment records into Comment objects kept in an observable collection, so
 * bound views see each change. Comments.Parse empties the collection and then builds one Comment
 * per array element from its id, author name, text, parent id and creation time. It also tries to
 * swap the placeholder picture for an image URI read from user_image. Comment.Copy builds a
 * separate object from an existing one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElroNex.DataObjects
{
    public class Comment
    {
        public int Id;
        public int ParentCommentId;

        /// <summary>
        /// Every new Comment starts with the round placeholder image from the application's
        /// resources, so a record without a usable user image still shows a picture.
        /// </summary>
        public Comment()
        {
            ProfilePicture = new BitmapImage(new Uri(@"pack://application:,,,/ElroNex;component/Resources/images/Image-Placeholder-Round.png"));
        }

        public ImageSource ProfilePicture { get; set; }
        public string CommentedBy { get; set; }
        public string Text { get; set; }

        public string CommentedTime { get; set; }

        /// <summary>
        /// The picture is cloned rather than shared, and a null picture stays null through the ?.
        /// operator.
        /// </summary>
        internal static Comment Copy(Comment srcComment)
        {
            return new Comment
            {
                Id = srcComment.Id,
                ProfilePicture = srcComment.ProfilePicture?.Clone(),
                Text = srcComment.Text,
                CommentedTime = srcComment.CommentedTime,
                CommentedBy = srcComment.CommentedBy
            };
        }
    }

    public class Comments : ObservableCollection<Comment>
    {
        public bool Parse(string commentsJSON)
        {
            var comments = JArray.Parse(commentsJSON);
            if (comments != null)
            {
                // Clearing first means a parse replaces earlier items rather than appending to
                // them; if a record throws partway, only the records before it remain.
                this.Clear();
                foreach (JObject comment in comments)
                {
                    var _comment = new Comment();
                    _comment.Id = (int)comment["id"];
                    _comment.CommentedBy = (string)comment["user_name"];
                    _comment.Text = (string)comment["comment"];
                    _comment.ParentCommentId = (int)comment["parent_id"];
                    _comment.CommentedTime = (string)comment["created_at"];
                    // The user_image token's JSON text must itself parse as an array. The value of
                    // the first property of its first element becomes the picture URI. Anything
                    // that throws while parsing or building the image is swallowed, and the
                    // placeholder stays.
                    string userImageJson = comment["user_image"]?.ToString();
                    if (userImageJson != null)
                    {
                        try
                        {
                            JArray arr = JArray.Parse(userImageJson);
                            if (arr.HasValues)
                            {
                                string path = (string)(arr[0] as JObject).Properties().ElementAt(0).Value;
                                _comment.ProfilePicture = new BitmapImage(new Uri(path));
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    this.Add(_comment);
                }
                return true;
            }
            return false;
        }
    }
}
