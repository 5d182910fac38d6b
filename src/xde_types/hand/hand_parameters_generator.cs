namespace xde_types.hand
{
    /// <summary>
    /// How the hand parameters are made: from the basic built-in model, or read from an XML file.
    /// </summary>
    public enum hand_parameters_generator : int
    {
        basic = 0,
        xml = 1
    }
}
