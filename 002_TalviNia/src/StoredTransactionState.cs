/// <summary>
/// Lifecycle of a stored transaction; InProgress is 0 and so is the default value.
/// </summary>
public enum StoredTransactionState
{
    InProgress,
    Succeeded,
    Failed,
    Restored,
}
