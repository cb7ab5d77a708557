// Game-wide pause and resume event names
public static class Director
{
    public const string EVENT_PAUSE = "event_pause";
    public const string EVENT_RESUME = "event_resume";
}
