namespace LitJson {
    /// <summary>
    /// A separate enum from the SoltaVex copy; values follow declaration order.
    /// </summary>
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
