/*
 * Contract for user feedback: an optional acceptance type, a read-only nullable acceptance flag,
 * and string values stored by key.
 */
namespace EvreNor
{
    public interface IUserFeedback
    {
        AcceptanceType? UserAcceptanceType
        {
            get; set;
        }
        bool? UserAccepted
        {
            get;
        }
        string GetFeedbackValue(string key);
        void SetFeedbackValue(string key, string value);
        void RemoveFeedbackValue(string key);
    }
}
