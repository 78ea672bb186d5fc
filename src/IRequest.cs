namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Marks a request kind that RequestHandler can map a message id to.
    /// </summary>
    interface IRequest
    {
    }
}
