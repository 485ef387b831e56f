/*
 * Round-trips each oneof case of DfuMessage through protobuf. Each run fills exactly one branch,
 * serialises the message to bytes, parses the bytes back and checks that both the selected case
 * and the whole message survive.
 */
using Google.Protobuf;
using Xunit;

namespace Server.Tests
{
    public class DfuMessageTests
    {
        [Theory]
        [InlineData(DfuMessage.MessageTypeOneofCase.SetDfuTarget)]
        [InlineData(DfuMessage.MessageTypeOneofCase.Data)]
        [InlineData(DfuMessage.MessageTypeOneofCase.Ping)]
        [InlineData(DfuMessage.MessageTypeOneofCase.Response)]
        public void Message_survives_serialise_and_parse(DfuMessage.MessageTypeOneofCase kind)
        {
            // The reflection descriptor must come from rk_boot.proto, so the message types below
            // are the ones generated from that file.
            Assert.Equal("rk_boot.proto", VelveRixReflection.Descriptor.Name);

            DfuMessage message = new DfuMessage();
            switch (kind)
            {
                case DfuMessage.MessageTypeOneofCase.SetDfuTarget:
                    message.SetDfuTarget = new SetDfuTarget { WhichFw = FwType.UiApp };
                    break;
                case DfuMessage.MessageTypeOneofCase.Data:
                    // Four bytes, a total size and a CRC with its top bit set, so an unsigned
                    // field above int range must also survive the trip.
                    message.Data = new Data { Data_ = ByteString.CopyFrom(1, 2, 3, 250), TotalSize = 4096, Crc = 0xDEADBEEF };
                    break;
                case DfuMessage.MessageTypeOneofCase.Ping:
                    message.Ping = new Ping { Echo = 1234 };
                    break;
                case DfuMessage.MessageTypeOneofCase.Response:
                    message.Response = new Response { Val = ResponseType.Error };
                    break;
            }

            // Only the wire bytes are shared between the original and the parsed message.
            DfuMessage parsed = DfuMessage.Parser.ParseFrom(message.ToByteArray());

            Assert.Equal(kind, parsed.MessageTypeCase);
            // Generated protobuf messages compare field by field, so this fails if any field,
            // including the byte string, changed on the way.
            Assert.Equal(message, parsed);
        }
    }
}
