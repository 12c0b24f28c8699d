using System;

/// <summary>
/// An action queued on a TaskContainer.
/// </summary>
public class Task
{
    private readonly Action action;

    public Task(Action action)
    {
        this.action = action;
    }

    public void Execute()
    {
        action();
    }
}
