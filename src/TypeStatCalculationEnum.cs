namespace IxroNor {
    /// <summary>
    /// How a stat's value or quota is filled: typed in by hand, or sent by an API.
    /// </summary>
    public enum TypeStatCalculationEnum {
        Manual = 0,
        API = 1
    }
}
