namespace Server
{
    /// <summary>
    /// Overall outcome of a burn, stored as an int in the result dictionary.
    /// </summary>
    public enum Result
    {
        OK,
        NOK
    }
}
