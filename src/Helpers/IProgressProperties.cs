namespace Welronia.Fpsico.Helpers
{
    /// <summary>
    /// Progress bar of a screen, updated by long operations that receive the screen's view model.
    /// </summary>
    public interface IProgressProperties
    {
        bool ShowProgress { get; set; }
        bool IsIndeterminated { get; set; }
        int StartingValue { get; set; }
        int EndValue { get; set; }
        string ProgressMessage { get; set; }
    }
}
