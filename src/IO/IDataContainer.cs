namespace ColossalFramework.IO
{
    /// <summary>
    /// An object that writes itself to and reads itself from a DataSerializer.
    /// </summary>
    public interface IDataContainer
    {
        void Serialize(DataSerializer s);
        void Deserialize(DataSerializer s);
        void AfterDeserialize(DataSerializer s);
    }
}
