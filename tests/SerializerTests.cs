/*
 * Round-trip tests for the two compact serializers: CompactFieldSerializer on a message header and
 * CompactPropertySerializer on contracts. They check that null strings, null byte arrays, enums
 * and booleans come back as written, and that a serialized null reads back as null.
 */
using CompactSerialization;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Serialization;
using MessageHeaders;
using Xunit;

namespace Tests
{
    public class SerializerTests
    {
        [Fact]
        public void FieldSerializerRoundTripsAHeaderAndNull()
        {
            ICompactSerializer serializer = CompactFieldSerializer.GetInstance();
            // The asserts fix the mapping: UserID null, message type 7, DestUserID "bob",
            // MessageID 42.
            byte[] buff = serializer.Serialize(new TextMessageHeader(null, 7, "bob", 42));

            TextMessageHeader header = serializer.Deserialize<TextMessageHeader>(buff, 0);

            Assert.Null(header.UserID);
            Assert.Equal(7, header.MessageType);
            Assert.Equal("bob", header.DestUserID);
            Assert.Equal(42, header.MessageID);
            // Serializing null must still yield bytes that deserialize to null.
            Assert.Null(serializer.Deserialize<TextMessageHeader>(serializer.Serialize<TextMessageHeader>(null), 0));
        }

        [Fact]
        public void PropertySerializerRoundTripsEnumsStringsBytesAndNulls()
        {
            CompactPropertySerializer serializer = CompactPropertySerializer.Default;
            // Only the middle of the three booleans is true, so the asserts catch GroupEnabled and
            // P2PEnabled landing in the wrong fields.
            ResLogonContract logon = serializer.Deserialize<ResLogonContract>(serializer.Serialize(new ResLogonContract(LogonResult.Failed, null, false, true, false)), 0);
            BinaryInformationContract info = serializer.Deserialize<BinaryInformationContract>(serializer.Serialize(new BinaryInformationContract(5, new byte[] { 1, 2 })), 0);
            // Content null must come back as null, not as an empty array.
            BinaryInformationContract empty = serializer.Deserialize<BinaryInformationContract>(serializer.Serialize(new BinaryInformationContract(null)), 0);

            Assert.Equal(LogonResult.Failed, logon.LogonResult);
            Assert.Null(logon.FailureCause);
            Assert.True(logon.GroupEnabled);
            Assert.False(logon.P2PEnabled);
            Assert.Equal(5, info.InformationType);
            Assert.Equal(new byte[] { 1, 2 }, info.Content);
            Assert.Null(empty.Content);
            Assert.Null(serializer.Deserialize<BinaryInformationContract>(serializer.Serialize<BinaryInformationContract>(null), 0));
        }
    }
}
