namespace DALLATIX
{

    public enum SchemaUIDs
    {
        // Numbered as ConnectorUIDs, which goes to the same registration call.
        Any = -1,
        Files = 1,
    }

}
