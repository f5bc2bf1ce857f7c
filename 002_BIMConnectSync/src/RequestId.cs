namespace BIMConnectSync
{
    /// <summary>
    /// What a queued request asks the command's Idling handler to do: create, update or delete an element, resolve
    /// the sections of a batch, prepare or save the stored ids, or rebuild the host model and update the manager.
    /// None marks a request that asks for nothing.
    /// </summary>
    public enum RequestId
    {
        None,
        Create,
        Update,
        Delete,
        Resolve,
        PrepareStorage,
        SaveStorage,
        SyncUpdate
    }
}
