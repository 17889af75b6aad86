namespace StateEngineCrank
{
    /// <summary>
    /// The versions of the generated code that a state machine can be read for.
    /// </summary>
    internal class KidVersion
    {
        public enum Version
        {
            Unknown
        }
    }
}
