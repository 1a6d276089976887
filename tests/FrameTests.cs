using System.Linq;
using VALLEMEX.bean;
using VALLEMEX.socket;
using Xunit;

namespace VALLEMEX.Tests
{
    public class FrameTests
    {
        [Fact]
        public void FrameSplitAcrossReadsIsDispatchedOnceAndBadChecksumIsDropped()
        {
            int mark = App.Mark();
            RecvBuffer buffer = new RecvBuffer(new RecvBuffer.Splitter());
            byte[] frame = App.DeviceFrame(0x02, 0x00, 0x52);
            buffer.Append(frame, 0, 3);
            buffer.Append(frame, 3, frame.Length - 3);
            Assert.True(App.WaitFor("JS> callbackFromWin(2, -19,'0')", mark));

            byte[] bad = App.DeviceFrame(0x02, 0x00, 0x54);
            bad[bad.Length - 1]++;
            buffer.Append(bad, 0, bad.Length);
            buffer.Append(App.DeviceFrame(0x02, 0x00, 0x56), 0, 8);
            Assert.True(App.WaitFor("JS> callbackFromWin(2, -17,'0')", mark));
            Assert.Equal(1, App.Count("JS> callbackFromWin(2, -19,'0')", mark));
            Assert.Equal(0, App.Count("callbackFromWin(2, -18,", mark));
            Assert.Equal(0, buffer.GetByteCount());

            // An A5 5A frame of a type the program does not handle is skipped, then dropped with
            // the frame after it.
            byte[] unhandled = { 0xA5, 0x5A, 0x05, 0x04, 0x00, 0x00, 0x00, 0x00 };
            buffer.Append(unhandled.Concat(App.DeviceFrame(0x02, 0x00, 0x58)).ToArray(), 0, 16);
            Assert.True(App.WaitFor("JS> callbackFromWin(2, -16,'0')", mark));
            Assert.Equal(0, buffer.GetByteCount());
        }

        [Fact]
        public void PackageSendFramesPayload()
        {
            Assert.Equal(new byte[] { 0xA5, 0x5A, 0x04, 0x00, 0x01, 0x02, 0x03 }, PackageTool.PackageSend(new byte[] { 0x01, 0x02 }));
        }

        [Fact]
        public void LevelModelsWriteAndReadTheirBytes()
        {
            MainLevel main = new MainLevel(0x50) { CMD = 0x07 };
            Assert.Equal(new byte[] { 0x07, 0x00, 0x00, 0x50 }, main.GetBytes());
            main.ParseData(App.DeviceFrame(0x00, 0x00, 0x64), 0, 8);
            Assert.Equal(0x64, main.data1);

            SubLevel sub = new SubLevel(0x50) { CMD = 0x07 };
            Assert.Equal(new byte[] { 0x07, 0x02, 0x00, 0x50 }, sub.GetBytes());
            sub.ParseData(new byte[] { 0x07, 0x02, 0x00, 0x33 }, 0, 4);
            Assert.Equal(0x33, sub.data1);
        }
    }
}
