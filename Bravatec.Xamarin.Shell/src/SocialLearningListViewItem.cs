/*
 * List-row model for a social learning item that extends the read-flag base with display colours
 * and an optional right-side view. It chooses an icon address from a custom override or the file
 * extension, and builds a subtitle from the upload end date and author.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SocialLearningListViewItem : Bravatec.Xamarin.Forms.SocialWithReadFlag
    {
        private Options o_Options;
        public SocialLearningListViewItem(Options Options)
        {
            o_Options = Options;
        }

        public View RightIcon { get; set; }

        public bool CustomIcons { get; set; }

        public string CustomUrl { get; set; }
        
        public Color TextColour { get; set; }

        public String IconUrl
        {
            get
            {
                // The custom address wins only when custom icons are switched on and an address is
                // set; otherwise the file type decides.
                if(CustomIcons && CustomUrl != null)
                {
                    return CustomUrl;
                }

                // Lower-casing makes the match case-insensitive, so "MP4" gets the video icon,
                // while unlisted types such as "pdf" fall to the text icon.
                switch(this.FileType.ToLower()){
                    case "mov":
                    case "mp4":
                    case "wmv":
                        return "http://www.mediahost.example/MobileApp/images/VideoIconNew.png";
                    case "jpg":
                    case "jpeg":
                    case "png":
                    case "gif":
                        return "http://www.mediahost.example/MobileApp/images/ImageIconNew.png";
                    default:
                        return "http://www.mediahost.example/MobileApp/images/TextIconNew.png";
                }
            }
        }

        public String TitleText
        {
            get
            {
                return base.TitleToDisplay;
            }
        }

        public String DescriptionText
        {
            get
            {
                // With both parts set, the result is the day/month/year date, then " - " and the
                // author. With no date, it starts with " - ". With neither part, it is empty.
                String texttext = "";
                
                if ((UploadEndDate != null)) {
                    texttext += UploadEndDate.Value.ToString("dd/MM/yyyy");
                }
                if (!string.IsNullOrWhiteSpace(Author))
                {
                    texttext += " - " + Author;
                }

                return texttext;
            }
        }
        
        public Color BackgroundColour { get; set; }

        public Color DividerColour { get; set; }

        
    }
}
