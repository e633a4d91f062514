namespace Solmevel.ServiceModel
{
    /// <summary>
    /// similar to the System.Net.CookieSameSite enum
    /// </summary>
    public enum CookieScope : int
    {
        /// <summary>
        /// The first member, Strict, has the value 0, so it is also the default value of this type.
        /// </summary>
        Strict,
        Lax,
        None
    }
}
