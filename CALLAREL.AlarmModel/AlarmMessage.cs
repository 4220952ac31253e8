/*
 * Defines the alert payload, a title, text and display style, marked for data-contract
 * serialization.
 */
using System.Runtime.Serialization;

namespace CALLAREL.AlarmModel
{
    /// <summary>
    /// The members start at 1, so a default style value of 0 matches neither member.
    /// </summary>
    public enum AlertDisplayStyle { NOTIFY = 1, POPUPBOX = 2 };

    [DataContract]
    public class AlarmMessage
    {
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string TxtMessage { get; set; }
        [DataMember]
        public AlertDisplayStyle DisplayStyle { get; set; }

        public AlarmMessage(string title, string text, AlertDisplayStyle style)
        {
            
            Title = title;
            TxtMessage = text;
            DisplayStyle = style;
        }
    }
}
