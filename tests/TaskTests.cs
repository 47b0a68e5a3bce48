using System.Threading.Tasks;
using Base.MTask;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class TaskTests
    {
        [Fact]
        public Task TaskMethodRunsOnSharedPool() => Host.Run(async () =>
        {
            var task = new TaskMethod<int> { Method = async () => { await Task.Delay(20); return 7; } };
            await task.AwaitDrive();
            Assert.Equal(7, task.Result);
        });
    }
}
