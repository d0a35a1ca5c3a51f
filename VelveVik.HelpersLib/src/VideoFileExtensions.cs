/*
 * Enumerates video file extension names as enum members.
 */
using System.ComponentModel;

namespace VelveVik.HelpersLib
{
    public enum VideoFileExtensions
    {
        [Description("MPEG-4 Video File")]
        mp4,
        /// <summary>
        /// Unlike mp4, this member carries no Description attribute.
        /// </summary>
        m4v,
    }
}
