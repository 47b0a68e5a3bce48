using System.Collections.Generic;
using System.Threading.Tasks;
using Base;
using Base.MTask;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class TaskTests
    {
        // a task that ends when the test says so
        class Gate : TaskBase
        {
            public readonly TaskCompletionSource<bool> Open = new TaskCompletionSource<bool>();
            public bool Started, Interrupted;
            protected override async void DoStart()
            {
                Started = true;
                await Open.Task;
                IsSelfFinishedFlag = true;
            }
            protected override void DoInterrupt() => Interrupted = true;
        }

        class WithDepends : TaskBase
        {
            public readonly List<string> Order = new List<string>();
            protected override void DoStart()
            {
                foreach (var name in new[] { "a", "b" })
                    AddDependTask(new TaskMethod { Method = async () => { await Task.Delay(10); Order.Add(name); } });
                IsSelfFinishedFlag = true;
            }
            protected override void DoFinish() => Order.Add("self");
        }

        class Step : TaskResult
        {
            public bool Ok;
            public bool Ran;
            protected override async void DoStart()
            {
                Ran = true;
                await Task.Delay(10);
                if (Ok) Success("ok"); else Fail("step failed");
            }
        }

        class Track : TaskTrackDepends
        {
            public Step[] Steps;
            protected override void CreateDepends()
            {
                foreach (var s in Steps) AddTrackTask(s);
            }
        }

        class Try : TaskRetInfo<int>
        {
            public int Value, Wait = 10;
            public bool Interrupted;
            protected override async void DoStart()
            {
                await Task.Delay(Wait);
                if (Value > 0) Success(Value); else Fail("no");
            }
            protected override void DoInterrupt() => Interrupted = true;
        }

        [Fact]
        public Task TaskMethodRunsOnSharedPool() => Host.Run(async () =>
        {
            var task = new TaskMethod<int> { Method = async () => { await Task.Delay(20); return 7; } };
            await task.AwaitDrive();
            Assert.Equal(7, task.Result);
            Assert.True(task.IsFinished);

            // a method that throws still ends its task
            var failing = new TaskMethod { Method = async () => { await Task.Delay(10); throw new System.InvalidOperationException("boom"); } };
            await failing.AwaitDrive();
            Assert.True(failing.IsFinished);
        });

        [Fact]
        public Task TaskEndsAfterItsDepends() => Host.Run(async () =>
        {
            var task = new WithDepends();
            await task.AwaitDrive(new TaskPool(true));
            Assert.Equal(new[] { "a", "b", "self" }, task.Order);
        });

        [Fact]
        public Task PoolPausesResumesAndInterrupts() => Host.Run(async () =>
        {
            var pool = new TaskPool(1, true);
            var first = new Gate();
            var second = new Gate();
            pool.Pause();
            pool.AddTask(first);
            pool.AddTask(second);
            await Task.Delay(100);
            Assert.False(first.Started);

            pool.Resume();
            while (!first.Started) await Task.Delay(10);
            Assert.Equal(2, pool.RemainCount);

            bool interrupted = false;
            pool.OnInterrupted += p => interrupted = true;
            await pool.Interrupt();
            Assert.True(interrupted && first.Interrupted && first.IsKilled);
            Assert.False(second.Started);
            Assert.True(pool.IsFinished);
            await first.WaitEnd(); // already ended: returns at once

            // a pool driven again keeps no handler of an earlier wait, and never starts a task interrupted while it waited
            var again = new TaskPool();
            for (int i = 0; i < 2; i++)
            {
                again.AddTask(new TaskMethod { Method = () => Task.Delay(10) });
                await again.AwaitDrive();
            }
            Assert.Null(again.OnEnded);
            var running = new Gate();
            var cancelled = new Gate();
            again.AddTask(running);
            again.AddTask(cancelled);
            var drive = again.AwaitDrive();
            while (!running.Started) await Task.Delay(10);
            await cancelled.Interrupt();
            running.Open.SetResult(true);
            await drive;
            Assert.False(cancelled.Started);
        });

        [Fact]
        public Task TrackDependsFailsOnFirstFailedStep() => Host.Run(async () =>
        {
            var ok = new Track { Steps = new[] { new Step { Ok = true }, new Step { Ok = true } } };
            await ok.AwaitDrive(new TaskPool(true));
            Assert.True(ok.IsSuccess);

            var steps = new[] { new Step { Ok = true }, new Step { Ok = false }, new Step { Ok = true } };
            var failing = new Track { Steps = steps };
            await failing.AwaitDrive(new TaskPool(true));
            Assert.False(failing.IsSuccess);
            Assert.Equal("step failed", failing.RetError);
            Assert.False(steps[2].Ran);
        });

        [Fact]
        public Task SelectorTakesFirstSuccess() => Host.Run(async () =>
        {
            var selector = new TaskPoolSelector<int> { ParalCount = 3 };
            var tries = new[] { new Try { Value = 0 }, new Try { Value = 5, Wait = 50 }, new Try { Value = 9, Wait = 2000 } };
            foreach (var t in tries) selector.AddTaskRet(t);
            await selector.AwaitDrive();
            Assert.True(selector.RetInfo.Success);
            Assert.Equal(5, selector.RetInfo.Result);
            Assert.True(tries[2].IsKilled && tries[2].Interrupted);

            var none = new TaskPoolSelector<int>();
            none.AddTaskRet(new Try { Value = 0 });
            none.AddTaskRet(new Try { Value = -1 });
            await none.AwaitDrive();
            Assert.False(none.RetInfo);
            Assert.Equal("全部失败", none.RetInfo.Message);

            // a success inside DoStart ends the pool before it is running: the natural finish keeps it
            var instant = new TaskPoolSelector<int>();
            instant.AddTaskRet(new Try { Value = 3, Wait = 0 });
            await instant.AwaitDrive();
            Assert.True(instant.RetInfo, instant.RetInfo.Message);
            Assert.Equal(3, instant.RetInfo.Result);
        });

        [Fact]
        public Task TimerRunsDelayedJobsUnlessCancelled() => Host.Run(async () =>
        {
            var ran = new List<string>();
            var remains = new List<int>();
            GlobalTimer.Instance.DelayDo(() => ran.Add("late"), 400, r => remains.Add(r));
            ulong cancelled = GlobalTimer.Instance.DelayDo(() => ran.Add("cancelled"), 50);
            GlobalTimer.Instance.RandDelayDo(() => ran.Add("rand"), 20, 60);
            GlobalTimer.Instance.Cancel(cancelled);
            await Task.Delay(200);
            Assert.Equal(new[] { "rand" }, ran);
            await Task.Delay(500);
            Assert.Equal(new[] { "rand", "late" }, ran);
            Assert.True(remains.Count > 2 && remains[0] > remains[remains.Count - 1]);
        });
    }
}
