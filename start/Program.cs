// The host's part of the game, as the engine does it (see README): boots the game and runs frames.
public static class Program
{
    public static void Main(string[] args)
    {
    }
}
