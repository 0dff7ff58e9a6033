namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    /// <summary>
    /// Answer of the sign-in calls of <see cref="WelsaliaAPI"/>: the bearer token of the session
    /// </summary>
    public class TokenResponse
    {
        /// <summary>
        /// Bearer token (JWT) of the signed-in user
        /// </summary>
        public string Token { get; set; }
    }
}
