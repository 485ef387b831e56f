using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The framing rules the robot link rests on, with raw frames the stand-in writes to the port.
    /// </summary>
    [Collection("Manager")]
    public class PacketRulesTests
    {
        private readonly ConnectedRobot robot;

        public PacketRulesTests(ConnectedRobot robot)
        {
            this.robot = robot;
        }

        /// <summary>
        /// A robot answer, short frame: 0xAA, length, type 30, id, sequence, status, payload, and
        /// the low byte of the sum of all bytes before it but the status.
        /// </summary>
        private static List<byte> Short_frame(int id, params int[] values)
        {
            var frame = new List<byte> { 0xAA, 0, 30, (byte)id, 0, 0 };
            frame.AddRange(values.SelectMany(v => System.BitConverter.GetBytes(v)));
            frame[1] = (byte)(frame.Count + 1);
            frame.Add((byte)frame.Where((b, i) => i != 5).Sum(b => b));
            return frame;
        }

        /// <summary>
        /// Long frame: 0xAA, 0, length low and high, device type, id, sequence, status, payload,
        /// checksum leaving out the status at index 7.
        /// </summary>
        private static List<byte> Long_frame(int id, params int[] values)
        {
            var frame = new List<byte> { 0xAA, 0, 0, 0, 0, (byte)id, 0, 0 };
            frame.AddRange(values.SelectMany(v => System.BitConverter.GetBytes(v)));
            int length = frame.Count + 1;
            frame[2] = (byte)length;
            frame[3] = (byte)(length >> 8);
            frame.Add((byte)frame.Where((b, i) => i != 7).Sum(b => b));
            return frame;
        }

        private long Stored(string api_message_name, int index = 0)
        {
            return Manager.Robot_api.Response_info[Manager.Get_api_message_id(api_message_name)].api_parameters[index].parameter;
        }

        private void Send(IEnumerable<byte> bytes)
        {
            Assert.Equal("ok", robot.Link.Control("send " + string.Concat(bytes.Select(b => b.ToString("x2")))));
        }

        [Fact]
        public void A_short_answer_lands_in_its_own_slot_and_a_bad_checksum_is_dropped()
        {
            int telemetry = Manager.Get_api_message_id("Telemetry"), a2d = Manager.Get_api_message_id("A2d");
            List<byte> bad = Short_frame(telemetry, 11111);
            bad[bad.Count - 1]++;
            Send(bad);
            // Noise before the frame is skipped; an answer for another id goes to that id's slot.
            Send(new byte[] { 0x01, 0x02 }.Concat(Short_frame(telemetry, 22222, 7)));
            ConnectedRobot.Wait_until(() => Stored("Telemetry") == 22222, "the telemetry answer");
            Assert.Equal(7, Stored("Telemetry", 1));

            var a2d_frame = new List<byte> { 0xAA, 0, 30, (byte)a2d, 0, 0, 1 };
            a2d_frame.AddRange(System.BitConverter.GetBytes(3333));
            a2d_frame[1] = (byte)(a2d_frame.Count + 1);
            a2d_frame.Add((byte)a2d_frame.Where((b, i) => i != 5).Sum(b => b));
            Send(a2d_frame);
            ConnectedRobot.Wait_until(() => Stored("A2d") == 3333, "the A2d answer");
            Assert.Equal(22222, Stored("Telemetry"));
        }

        [Fact]
        public void A_long_answer_is_read_whole()
        {
            int[] values = Enumerable.Range(1000, 80).ToArray();
            Send(Long_frame(Manager.Get_api_message_id("Telemetry"), values));
            ConnectedRobot.Wait_until(() => Stored("Telemetry", 79) == 1079, "the long telemetry answer");
            Assert.Equal(1000, Stored("Telemetry"));
        }

        [Fact]
        public void An_earlier_request_s_answer_does_not_end_the_wait_for_a_later_one()
        {
            int acknowledge = Manager.Get_api_message_id("Acknowledge");
            robot.Link.Control("pause");
            try
            {
                byte sequence = Manager.Robot_api.Robot_send_api_message(acknowledge, null, 0, 0, false, 0)[4];
                Manager.Robot_api.Api_params_returned.Reset();
                Manager.Robot_api.Robot_get_telemetry();
                // The keep-alive's answer comes while the telemetry's is awaited.
                List<byte> answer = Short_frame(acknowledge);
                answer[4] = sequence;
                answer[answer.Count - 1] += sequence;
                Send(answer);
                Assert.False(Manager.Robot_api.Api_params_returned.WaitOne(500));
            }
            finally
            {
                robot.Link.Control("resume");
            }
        }

        [Fact]
        public void The_robot_accepts_the_frames_the_manager_builds()
        {
            int before = int.Parse(robot.Link.Control("get count.bad"));
            Assert.True(Manager.Get_robot_telemetry());
            Assert.Equal(before, int.Parse(robot.Link.Control("get count.bad")));
            Assert.Equal((byte)(0xAA + 7 + 30 + 2), GlobalFunctions.Check_sum(new byte[] { 0xAA, 7, 30, 2, 0, 9 }, 7));
        }
    }
}
