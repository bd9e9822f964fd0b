using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A piece of work for TaskExecutor.
/// </summary>
public class Task
{
    private readonly Action Work;

    public Task(Action work)
    {
        Work = work;
    }

    public void Run()
    {
        Work();
    }
}

/// <summary>
/// Runs work queued from any thread on the main thread, in order, in its Update. Each scene that
/// handles packets carries one.
/// </summary>
public class TaskExecutor : MonoBehaviour
{
    private readonly Queue<Task> Tasks = new Queue<Task>();

    public static TaskExecutor Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void ScheduleTask(Task task)
    {
        lock (Tasks)
        {
            Tasks.Enqueue(task);
        }
    }

    public void ScheduleTask(Action work)
    {
        ScheduleTask(new Task(work));
    }

    private void Update()
    {
        while (true)
        {
            Task task;
            lock (Tasks)
            {
                if (Tasks.Count == 0)
                {
                    return;
                }
                task = Tasks.Dequeue();
            }
            task.Run();
        }
    }
}
