using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs on the main thread, in its Update and in order, the tasks other threads schedule. It must
/// exist before they call GetInstance; only the queue is shared between threads.
/// </summary>
public class TaskContainer : MonoBehaviour
{
    private static TaskContainer instance;

    private readonly Queue<Task> tasks = new Queue<Task>();

    public static TaskContainer GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
    }

    public void ScheduleTask(Task task)
    {
        lock (tasks)
        {
            tasks.Enqueue(task);
        }
    }

    void Update()
    {
        while (true)
        {
            Task task;
            lock (tasks)
            {
                if (tasks.Count == 0)
                {
                    return;
                }
                task = tasks.Dequeue();
            }
            task.Execute();
        }
    }
}
