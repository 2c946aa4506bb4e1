namespace DraneVo
{
    /// <summary>
    /// Implemented by AnimatorAI; nothing calls through it, so it declares no members.
    /// </summary>
    public interface AnimtorInterface
    {
    }
}
