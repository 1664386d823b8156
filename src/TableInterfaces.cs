namespace GameKernel
{
    /// <summary>
    /// A record held in a table. The record types are the game's own.
    /// </summary>
    public interface IRecord
    {
    }

    /// <summary>
    /// Fills a registered table from a buffer.
    /// </summary>
    public interface ILoader
    {
        bool LoadBuffer( byte[] buffer );
    }

    /// <summary>
    /// Loads a lazy record by itself instead of parsing it from the table's buffer.
    /// </summary>
    public interface ICustomLoader
    {
        bool isLoaded { get; }
        void Load();
    }

    /// <summary>
    /// A record whose body is parsed from the table's shared buffer on its first find.
    /// </summary>
    public interface ILoadOnDemand
    {
        ICustomLoader CustomLoader { get; }
        BufferInfo BufferInfo { get; set; }
        void OnLoadFinished();
    }
}
