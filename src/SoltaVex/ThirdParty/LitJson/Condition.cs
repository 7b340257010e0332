/*
 * Internal enum of five conditions, InArray 0 through Value 4.
 */
namespace SoltaVex.ThirdParty.LitJson {
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
