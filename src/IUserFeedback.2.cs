/*
 * Describes an object that holds the user's acceptance state and string feedback values, which are
 * read, set and removed by key.
 */
namespace EvreNor
{
    public interface IUserFeedback
    {
        AcceptanceType? UserAcceptanceType { get; set; }
        bool? UserAccepted { get; }
        string GetFeedbackValue(string key);
        void SetFeedbackValue(string key, string value);
        void RemoveFeedbackValue(string key);
    }
}
