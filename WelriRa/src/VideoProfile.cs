/*
 * Holds encoding settings for video output, plus a helper that recognises video files by
 * extension. VideoProfileFactory builds its extension list once in a static constructor, exposes
 * it as a semicolon-separated string and matches FileInfo extensions against the split array.
 * VideoProfile is a settings object whose adjustable string fields start as the Auto marker;
 * encoder names and file types are fixed, and only ProfileName raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace WelriRa
{
    public class VideoProfileFactory
    {
        private static string s_videoFileExtensions;
        private static string[] s_videoFileExtensionArray;

        static VideoProfileFactory()
        {
            s_videoFileExtensions = "*.mp4;*.avi;*.mov;*.qt;*.mpg;*.mpeg;*.divx;*.mts";
            s_videoFileExtensionArray = s_videoFileExtensions.Split(';');
        }
        public static String VideoFileExtensions
        {
            get
            {
                return s_videoFileExtensions;
            }
        }
        public static bool IsVideoFile(System.IO.FileInfo fileInfo)
        {
            // FileInfo.Extension includes the leading dot, so 'clip.MOV' becomes '*.MOV' and
            // matches '*.mov' with case ignored; a file with no extension becomes '*' and matches
            // nothing.
            String allExtension = "*" + fileInfo.Extension;
            foreach (String ext in s_videoFileExtensionArray)
            {
                // Compare case insensitive
                if (ext.Equals(allExtension, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }


    public class VideoProfile : INotifyPropertyChanged, System.ICloneable
    {
        public const string TYPE_STRING = "FFMpeg mp4";
        public const string AUTO_STRING = "Auto";

        // Implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public VideoProfile()
        {
            // Every adjustable output setting starts as AUTO_STRING, while the Source* properties
            // are left null.
            isEditable = true;

            Quality = AUTO_STRING;
            Width = AUTO_STRING;
            Height = AUTO_STRING;
            AspectX = AUTO_STRING;
            AspectY = AUTO_STRING;
            FrameRateNum = AUTO_STRING;
            FrameRateDenom = AUTO_STRING;
            AudioSampleRate = AUTO_STRING;
            VideoThreadCount = AUTO_STRING;
            AudioThreadCount = AUTO_STRING;
            BitRate = AUTO_STRING;
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy: every field is copied, including isEditable
            // and the PropertyChanged delegate, so the clone notifies the same subscribers as the
            // original.
            return MemberwiseClone();
        }

        #region Properties

        private string profileName;
        /// <summary>
        /// Name of this profile
        /// </summary>
        public string ProfileName
        {
            get
            {
                return profileName;
            }
            set
            {
                profileName = value;
                OnPropertyChanged("ProfileName");
            }
        }

        // True if this is system video profile and can not be edited.
        private bool isEditable;
        public bool IsEditable
        {
            get
            {
                return isEditable;
            }
            set
            {
                isEditable = value;
            }
        }

        /// <summary>
        /// The getter returns a fixed name and the setter discards its value, so any assignment,
        /// including one made by a serializer, has no effect.
        /// </summary>
        public string VideoEncoderName
        {
            get
            {
                return "X264 H264 encoder";
            }
            set
            {
            }
        }

        public string AudioEncoderName
        {
            get
            {
                return "FFmpeg AAC encoder";
            }
            set
            {
            }
        }

        /// <summary>
        /// Getter-only properties like this one and OutputFileType are skipped by XmlSerializer,
        /// which only writes public read/write properties.
        /// </summary>
        public string SourceFileType
        {
            get
            {
                return "mp4";
            }
        }

        /// <summary>
        /// The Source* values are plain strings with no validation or change notification, and they
        /// stay null until set.
        /// </summary>
        public string SourceBitRate
        {
            set;
            get;
        }

        public string SourceWidth
        {
            set;
            get;
        }
        public string SourceHeight
        {
            set;
            get;
        }
        public string SourceAspectX
        {
            set;
            get;
        }
        public string SourceAspectY
        {
            set;
            get;
        }
        public string SourceFrameRateNum
        {
            set;
            get;
        }
        public string SourceFrameRateDenom
        {
            set;
            get;
        }
        public string SourceAudioSampleRate
        {
            set;
            get;
        }

        public string OutputFileType
        {
            get
            {
                return "mp4";
            }
        }

        /// <summary>
        /// The output settings are plain strings holding AUTO_STRING until set; nothing here parses
        /// them, checks them or raises change notifications for them.
        /// </summary>
        public string BitRate
        {
            set;
            get;
        }

        public string Quality
        {
            set;
            get;
        }

        public string Width
        {
            set;
            get;
        }

        public string Height
        {
            set;
            get;
        }

        public string AspectX
        {
            set;
            get;
        }

        public string AspectY
        {
            set;
            get;
        }

        public string FrameRateNum
        {
            set;
            get;
        }

        public string FrameRateDenom
        {
            set;
            get;
        }

        public string AudioSampleRate
        {
            set;
            get;
        }

        public string VideoThreadCount
        {
            get;
            set;
        }

        public string AudioThreadCount
        {
            set;
            get;
        }

        private const int CURRENT_FILE_VERSION = 1;
        private const string VERSION_ATTRIBUTE_NAME = "version";

        #endregion
    }
}
