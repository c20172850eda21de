namespace TaskNotifier
{
    /// <summary>
    /// The object SkinDlg holds as ExternalObject.
    /// </summary>
    public class External
    {
    }
}
