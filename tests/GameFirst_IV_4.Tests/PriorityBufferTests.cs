using Xunit;

namespace GameFirst_IV_4.Tests
{
    public class PriorityBufferTests
    {
        [Fact]
        public void EachPriorityQueueHandsPacketsBackInOrderWithTheirIds()
        {
            AppDataFolder.UseNew();
            EventHandler engine = new EventHandler();
            // Sends are placed between two receives of the same priority to show that send and
            // receive queues are kept apart.
            for (int priority = 1; priority <= 5; priority++)
            {
                engine.insert_receive_Data(priority, new byte[] { (byte)priority, 1 }, (ulong)(100 + priority));
                engine.insert_send_Data(priority, new byte[] { (byte)priority, 2 }, (ulong)(200 + priority));
                engine.insert_receive_Data(priority, new byte[] { (byte)priority, 3 }, (ulong)(300 + priority));
            }

            for (int priority = 1; priority <= 5; priority++)
            {
                // Each result is { id, bytes }, read first-in first-out per priority.
                object[] first = engine.get_receive_Data(priority);
                object[] second = engine.get_receive_Data(priority);
                object[] sent = engine.get_send_Data(priority);
                Assert.Equal((ulong)(100 + priority), first[0]);
                Assert.Equal(new byte[] { (byte)priority, 1 }, first[1]);
                Assert.Equal((ulong)(300 + priority), second[0]);
                Assert.Equal(new byte[] { (byte)priority, 3 }, second[1]);
                Assert.Equal((ulong)(200 + priority), sent[0]);
                Assert.Equal(new byte[] { (byte)priority, 2 }, sent[1]);
            }
        }

        [Fact]
        public void AnUnknownPriorityKeepsNothingAndGivesNothingBack()
        {
            AppDataFolder.UseNew();
            EventHandler engine = new EventHandler();
            engine.insert_receive_Data(0, new byte[] { 1 }, 1);
            engine.insert_send_Data(6, new byte[] { 2 }, 2);

            // Priorities outside 1 to 5 are dropped on insert and give null on read.
            Assert.Null(engine.get_receive_Data(0));
            Assert.Null(engine.get_send_Data(6));
            // Valid queues that received nothing throw instead of returning null, so callers must
            // tell empty from unknown.
            Assert.Throws<System.InvalidOperationException>(() => engine.get_receive_Data(1));
            Assert.Throws<System.InvalidOperationException>(() => engine.get_send_Data(5));
        }
    }
}
