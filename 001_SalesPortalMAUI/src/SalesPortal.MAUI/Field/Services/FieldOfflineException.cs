namespace SalesPortal.MAUI.Field;

/// <summary>Thrown by <see cref="IReferenceData.GetAsync"/> when there is nothing good to give back: no internet, not signed in, or the server is not answering. The message is written for the person reading it. </summary>
public class FieldOfflineException : Exception
{
    /// <summary>
    /// Only the message is kept; no inner exception travels with it, so callers get nothing but
    /// this text.
    /// </summary>
    public FieldOfflineException(string message) : base(message) { }
}
