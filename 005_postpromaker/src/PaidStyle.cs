namespace postpromaker
{
    /// <summary>
    /// A style the user has bought. The list of them is cleared at each sign-in and sign-out.
    /// </summary>
    public class PaidStyle
    {
    }
}
