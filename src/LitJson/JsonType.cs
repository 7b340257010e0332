namespace LitJson {
    /// <summary>
    /// None is 0 here too, but this type is not interchangeable with the SoltaVex JsonType.
    /// </summary>
    public enum JsonType {
        None,
        Object,
        Array,
        String,
        Natural,
        Real,
        Boolean
    }
}
