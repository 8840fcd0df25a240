namespace BralaNia.Client.Models.Enums;

public enum PackageRecognitionStates
{
    New,
    Received,
    Recognizing,
    Recognized,
    HasErrors,
    TimedOut
}
