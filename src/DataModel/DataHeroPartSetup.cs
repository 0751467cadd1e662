/*
 * One hero part: a mesh UID plus its list of DataColorReplacement entries.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace DataModel
{
	[ProtoContract]
	public class DataHeroPartSetup
	{
		
		[ProtoMember(1)]
		public string meshUID;
		[ProtoMember(2)]
		public List<DataColorReplacement> colorReplacements;
	}
}
