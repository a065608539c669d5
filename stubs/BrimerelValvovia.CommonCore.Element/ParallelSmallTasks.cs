// Stands in for the vendor's small-task runner, written from its caller in 010 (Averagines.CreateTable).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrimerelValvovia.CommonCore.Element
{
    /// <summary>A unit of work for ParallelSmallTasks.</summary>
    public interface ISmallTask
    {
        void Run();
    }

    /// <summary>Runs small tasks on up to MaxWorkers threads and returns when all are done.</summary>
    public class ParallelSmallTasks
    {
        public int MaxWorkers { get; set; } = Environment.ProcessorCount;

        public void RunInParallel(IEnumerable<ISmallTask> tasks)
        {
            Parallel.ForEach(tasks, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, MaxWorkers) }, task => task.Run());
        }
    }
}
