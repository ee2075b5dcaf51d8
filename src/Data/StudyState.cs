namespace Welronia.Fpsico.Data
{
    /// <summary>
    /// State of a study, stored as a number in Study.State. Only one study is Active at a time;
    /// Importing and Deleting mark a copy or a delete that has not finished.
    /// </summary>
    public enum StudyState
    {
        InDesign,
        Active,
        Closed,
        Importing,
        Deleting
    }
}
