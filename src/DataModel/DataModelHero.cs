/*
 * A hero made of a list of part setups, an animation name and frame number, and skin and hair
 * colors, all stored as protobuf-net fields.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace DataModel
{
    [ProtoContract]
    public class DataModelHero
    {
        [ProtoMember(1)]
        public List<DataHeroPartSetup> parts;

        [ProtoMember(2)]
        public string animationName;
        [ProtoMember(3)]
        public int animationFrame;

        [ProtoMember(4)]
        public SerializableColor skinColor;
        [ProtoMember(5)]
        public SerializableColor hairColor;
    }
}
