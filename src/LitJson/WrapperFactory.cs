namespace LitJson {
    /// <summary>
    /// Distinct from the SoltaVex WrapperFactory even though the signature matches.
    /// </summary>
    public delegate IJsonWrapper WrapperFactory ();
}
