// Stand-in for TaskEx of Microsoft.Bcl.Async, which no registry here serves:
// the two Run forms the agent calls, handed on to Task.Run.
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task<TResult> Run<TResult>(Func<Task<TResult>> function) => Task.Run(function);

        public static Task Run(Action action) => Task.Run(action);
    }
}
