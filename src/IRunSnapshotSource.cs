/// <summary>
/// Lets a source try to fill a given run snapshot, reporting success as a bool.
/// </summary>
public interface IRunSnapshotSource
{
    bool TryCaptureRun(SaveData.RunSnapshot into);
}
