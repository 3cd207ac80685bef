namespace EvreNor
{
    // NOTE: adapt FieldInfoAdapter, e.g. DateTime fields still make it complicated ...
    public enum FieldInputOptions
    {
        /// <summary>
        /// Disabled is 0 and is what default(FieldInputOptions) yields. An unset field option
        /// therefore reads as Disabled.
        /// </summary>
        Disabled,
        Required,
        Optional,
    }
}
