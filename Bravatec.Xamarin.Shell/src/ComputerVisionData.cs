using System.Collections.Generic;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// What the computer vision service found in an image; its colours are a
    /// <see cref="CognitiveServices.Color"/>. Lower-case names match the service's JSON fields.
    /// </summary>
    public class ComputerVisionData
    {
        #region Nested types

        /// <summary>A face found in the image.</summary>
        public class Face
        {
            /// <summary>Estimated age.</summary>
            public int age { get; set; }

            /// <summary>Estimated gender.</summary>
            public string gender { get; set; }
        }

        /// <summary>A category the image falls in.</summary>
        public class Category
        {
            /// <summary>Category name, words joined by underscores.</summary>
            public string name { get; set; }

            /// <summary>Confidence, 0 to 1.</summary>
            public double score { get; set; }
        }

        /// <summary>A tag describing the image.</summary>
        public class Tag
        {
            /// <summary>Tag name.</summary>
            public string name { get; set; }

            /// <summary>Confidence, 0 to 1.</summary>
            public double confidence { get; set; }
        }

        /// <summary>Size and format of the image.</summary>
        public class Metadata
        {
            /// <summary>Width in pixels.</summary>
            public int width { get; set; }

            /// <summary>Height in pixels.</summary>
            public int height { get; set; }

            /// <summary>Image format, e.g. "Jpeg".</summary>
            public string format { get; set; }
        }

        #endregion

        #region Results

        /// <summary>Faces found.</summary>
        public List<Face> faces { get; set; }

        /// <summary>Categories.</summary>
        public List<Category> categories { get; set; }

        /// <summary>Tags.</summary>
        public List<Tag> tags { get; set; }

        /// <summary>Size and format.</summary>
        public Metadata metadata { get; set; }

        /// <summary>Colours.</summary>
        public CognitiveServices.Color color { get; set; }

        /// <summary>The service's answer as it came.</summary>
        public string RAW_JSON { get; set; }

        #endregion
    }
}
