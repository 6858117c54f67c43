namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// What the emotion service read from a face. Lower-case names match the service's JSON fields.
    /// </summary>
    public class EmoteData
    {
        /// <summary>Score of each emotion, 0 to 1.</summary>
        public class Scores
        {
            /// <summary>Anger.</summary>
            public double anger { get; set; }

            /// <summary>Contempt.</summary>
            public double contempt { get; set; }

            /// <summary>Disgust.</summary>
            public double disgust { get; set; }

            /// <summary>Fear.</summary>
            public double fear { get; set; }

            /// <summary>Happiness.</summary>
            public double happiness { get; set; }

            /// <summary>Neutral.</summary>
            public double neutral { get; set; }

            /// <summary>Sadness.</summary>
            public double sadness { get; set; }

            /// <summary>Surprise.</summary>
            public double surprise { get; set; }
        }

        /// <summary>The emotion scores.</summary>
        public Scores scores { get; set; }

        /// <summary>The service's answer as it came.</summary>
        public string RAW_JSON { get; set; }
    }
}
