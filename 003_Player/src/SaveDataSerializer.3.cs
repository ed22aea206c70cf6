/*
 * Hand-written protobuf-net serializer that turns a player's analysis record and its nested item,
 * distractor, adaptation and log entries into tagged binary fields and back. Each type has a
 * Write/Read overload pair, and a parent calls the child's pair inside a length-delimited
 * sub-item, so one top-level call walks the whole object graph. Writers leave out zero and null
 * values, and readers tolerate any field order, repeated fields and unknown tags. Because of this,
 * a reader that fills an existing object keeps that object's value for any field the stream leaves
 * out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

sealed public partial class SaveDataSerializer : TypeModel {
	private static void Write(QuateVia.Protobuf.Analysis.ProtoAnalysisData a, ProtoWriter b) {
		// Only the exact type is accepted; a subclass instance throws rather than silently losing
		// its extra members.
		if(a.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoAnalysisData),a.GetType());
		{ // playerID
			long x = a.playerID;
			ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
			ProtoWriter.WriteInt64(x, b);
		}
		{ // totalTrialTime
			long x = a.totalTrialTime;
			// Zero totals are skipped to save space; the reader then leaves the field at whatever
			// the target object already holds, which is 0 for a freshly constructed one.
			if(x != default(long)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Variant, b);
				ProtoWriter.WriteInt64(x, b);
			}
		}
		{ // totalLevelTime
			long x = a.totalLevelTime;
			if(x != default(long)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
				ProtoWriter.WriteInt64(x, b);
			}
		}
		{ // totalGameTime
			long x = a.totalGameTime;
			if(x != default(long)) {
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
				ProtoWriter.WriteInt64(x, b);
			}
		}
		// Each dictionary entry becomes its own occurrence of field 5, wrapped as a sub-item and
		// encoded by the key/value pair overload; a null or empty dictionary writes nothing.
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoModuleTime> x0 = a.moduleTimes;
		if(x0!=null)
		foreach(var y in x0) {
			ProtoWriter.WriteFieldHeader(5, WireType.String, b);
			// The pair is a value type, so no instance is handed to StartSubItem here, unlike the
			// list items below.
			var t = ProtoWriter.StartSubItem(null, b);
			Write(y, b);
			ProtoWriter.EndSubItem(t, b);
		}
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge> x1 = a.itemKnowledge;
		if(x1!=null)
		foreach(var y in x1) {
			ProtoWriter.WriteFieldHeader(6, WireType.String, b);
			var t = ProtoWriter.StartSubItem(null, b);
			Write(y, b);
			ProtoWriter.EndSubItem(t, b);
		}
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> x2 = a.itemDistractorKnowledge;
		if(x2!=null)
		foreach(var y in x2) {
			ProtoWriter.WriteFieldHeader(7, WireType.String, b);
			var t = ProtoWriter.StartSubItem(null, b);
			Write(y, b);
			ProtoWriter.EndSubItem(t, b);
		}
		// List items keep their order on the wire, and the reader appends them in that same order.
		List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState> x3 = a.dimensionAdaptationStates;
		if(x3!=null)
		foreach(var y in x3) {
			ProtoWriter.WriteFieldHeader(8, WireType.String, b);
			var t = ProtoWriter.StartSubItem(y, b);
			Write(y, b);
			ProtoWriter.EndSubItem(t, b);
		}
		List<QuateVia.Protobuf.Logging.ProtoMiniLog> x4 = a.miniLogs;
		if(x4!=null)
		foreach(var y in x4) {
			ProtoWriter.WriteFieldHeader(9, WireType.String, b);
			var t = ProtoWriter.StartSubItem(y, b);
			Write(y, b);
			ProtoWriter.EndSubItem(t, b);
		}
		{ // totalTrialSelectableTime
			// Field 10 is written after field 9, so tags are not in ascending order; the reader's
			// switch does not depend on order.
			long x = a.totalTrialSelectableTime;
			if(x != default(long)) {
				ProtoWriter.WriteFieldHeader(10, WireType.Variant, b);
				ProtoWriter.WriteInt64(x, b);
			}
		}
	}

	/// <summary>
	/// Decodes fields until ReadFieldHeader returns 0, the end of this message or sub-item, filling
	/// a if one was passed in, or a new instance otherwise. A scalar that appears twice keeps its
	/// last value.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoAnalysisData Read(QuateVia.Protobuf.Analysis.ProtoAnalysisData a, ProtoReader b) {
		int i;
		while((i = b.ReadFieldHeader())>0)
		switch(i) {
			case 1: {
				// The object is created lazily on the first field and registered with the reader
				// through NoteObject before its members are filled.
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = b.ReadInt64();
				a.playerID = x;
				break;
			}
			case 2: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = b.ReadInt64();
				a.totalTrialTime = x;
				break;
			}
			case 3: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = b.ReadInt64();
				a.totalLevelTime = x;
				break;
			}
			case 4: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = b.ReadInt64();
				a.totalGameTime = x;
				break;
			}
			case 5: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				// Entries are added to the existing dictionary when there is one, so decoding into
				// a populated object merges rather than replaces.
				var x = a.moduleTimes;
				var y0 = x;
				if(x==null)x=new Dictionary<string,QuateVia.Protobuf.Analysis.ProtoModuleTime>();
				int f = b.FieldNumber;
				// The do/while consumes every consecutive field-5 entry in one pass; if another
				// tag splits the entries, case 5 runs again and reuses the now-assigned
				// dictionary.
				do {
					var y = x;
					KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoModuleTime> z = default(KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoModuleTime>);
					var t = ProtoReader.StartSubItem(b);
					// An empty pair goes into the pair overload, which returns the decoded key and
					// value.
					var d = Read(z, b);
					ProtoReader.EndSubItem(t, b);
					((ICollection<KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoModuleTime>>)y).Add(d);
				} while(b.TryReadFieldHeader(f));
				// The property is written back only when a new collection was created here. For
				// example, if a.moduleTimes was null, y0 is null and x is new, so x gets assigned;
				// if it already existed, y0 and x are the same and nothing is reassigned.
				y0 = ((object)y0==(object)x) ? null : x;
				if(y0!=null)a.moduleTimes = y0;
				break;
			}
			case 6: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = a.itemKnowledge;
				var y0 = x;
				if(x==null)x=new Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge>();
				int f = b.FieldNumber;
				do {
					var y = x;
					KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge> z = default(KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge>);
					var t = ProtoReader.StartSubItem(b);
					var d = Read(z, b);
					ProtoReader.EndSubItem(t, b);
					((ICollection<KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemKnowledge>>)y).Add(d);
				} while(b.TryReadFieldHeader(f));
				y0 = ((object)y0==(object)x) ? null : x;
				if(y0!=null)a.itemKnowledge = y0;
				break;
			}
			case 7: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = a.itemDistractorKnowledge;
				var y0 = x;
				if(x==null)x=new Dictionary<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>();
				int f = b.FieldNumber;
				do {
					var y = x;
					KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge> z = default(KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>);
					var t = ProtoReader.StartSubItem(b);
					var d = Read(z, b);
					ProtoReader.EndSubItem(t, b);
					((ICollection<KeyValuePair<string,QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge>>)y).Add(d);
				} while(b.TryReadFieldHeader(f));
				y0 = ((object)y0==(object)x) ? null : x;
				if(y0!=null)a.itemDistractorKnowledge = y0;
				break;
			}
			case 8: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = a.dimensionAdaptationStates;
				var y0 = x;
				if(x==null)x=new List<QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState>();
				int f = b.FieldNumber;
				do {
					var y = x;
					var t = ProtoReader.StartSubItem(b);
					// A null target makes the nested reader build a fresh adaptation state for
					// every entry.
					var d = Read((QuateVia.Protobuf.Analysis.ProtoDimensionAdaptationState)null, b);
					ProtoReader.EndSubItem(t, b);
					y.Add(d);
				} while(b.TryReadFieldHeader(f));
				y0 = ((object)y0==(object)x) ? null : x;
				if(y0!=null)a.dimensionAdaptationStates = y0;
				break;
			}
			case 9: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = a.miniLogs;
				var y0 = x;
				if(x==null)x=new List<QuateVia.Protobuf.Logging.ProtoMiniLog>();
				int f = b.FieldNumber;
				do {
					var y = x;
					var t = ProtoReader.StartSubItem(b);
					var d = Read((QuateVia.Protobuf.Logging.ProtoMiniLog)null, b);
					ProtoReader.EndSubItem(t, b);
					y.Add(d);
				} while(b.TryReadFieldHeader(f));
				y0 = ((object)y0==(object)x) ? null : x;
				if(y0!=null)a.miniLogs = y0;
				break;
			}
			case 10: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				var x = b.ReadInt64();
				a.totalTrialSelectableTime = x;
				break;
			}
			// Unknown tags are skipped, so data written with extra fields still loads, and those
			// fields are lost on the next save.
			default:
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
				b.SkipField();
				break;
		}
		// An empty message, with no fields at all, still yields a default instance rather than
		// null.
		if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoAnalysisData(),b);
		return a;
	}

	/// <summary>
	/// Writes one item's knowledge record; every member is optional on the wire.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoItemKnowledge a, ProtoWriter b) {
		if(a.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoItemKnowledge))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoItemKnowledge),a.GetType());
		{ // itemName
			var x = a.itemName;
			// A null name is left out, and the reader assigns only non-null strings, so a missing
			// name keeps the target's existing value.
			if(x != null) {
				ProtoWriter.WriteFieldHeader(1, WireType.String, b);
				ProtoWriter.WriteString(x, b);
			}
		}
		{ // itemKnowledge
			float x = a.itemKnowledge;
			// The float travels as a fixed 4-byte value. Since -0.0f equals 0f, negative zero is
			// skipped as well, while NaN is not equal to zero and is written.
			if(x != default(float)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Fixed32, b);
				ProtoWriter.WriteSingle(x, b);
			}
		}
		{ // shownCount
			int x = a.shownCount;
			// Counts are Int32 varints; a negative count would take ten bytes because it is
			// sign-extended to 64 bits.
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // distractorsCount
			int x = a.distractorsCount;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // learnedTimeStamp
			long x = a.learnedTimeStamp;
			if(x != default(long)) {
				ProtoWriter.WriteFieldHeader(5, WireType.Variant, b);
				ProtoWriter.WriteInt64(x, b);
			}
		}
	}

	/// <summary>
	/// Mirrors the writer: tags 1 to 5 fill the matching members, and an absent tag leaves the
	/// member untouched.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoItemKnowledge Read(QuateVia.Protobuf.Analysis.ProtoItemKnowledge a, ProtoReader b) {
		int i;
		while((i = b.ReadFieldHeader())>0)
		switch(i) {
			case 1: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
				var x = b.ReadString();
				if(x!=null)a.itemName = x;
				break;
			}
			case 2: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
				// ReadSingle reads the 4-byte fixed value that the writer stored.
				var x = b.ReadSingle();
				a.itemKnowledge = x;
				break;
			}
			case 3: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
				var x = b.ReadInt32();
				a.shownCount = x;
				break;
			}
			case 4: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
				var x = b.ReadInt32();
				a.distractorsCount = x;
				break;
			}
			case 5: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
				var x = b.ReadInt64();
				a.learnedTimeStamp = x;
				break;
			}
			default:
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
				b.SkipField();
				break;
		}
		if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoItemKnowledge(),b);
		return a;
	}

	/// <summary>
	/// All three counters are skipped when zero, so an all-zero distractor record encodes as an
	/// empty sub-item and reads back as a default instance.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoDistractorData a, ProtoWriter b) {
		if(a.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoDistractorData))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoDistractorData),a.GetType());
		{ // timesWronglySelected
			int x = a.timesWronglySelected;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(1, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // timesAppearedInAllTrials
			int x = a.timesAppearedInAllTrials;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // timesAppearedInCorrectTrial
			int x = a.timesAppearedInCorrectTrial;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
	}

	/// <summary>
	/// Uses the same lazy-create, skip-unknown loop as the other readers; a later repeat of a tag
	/// overwrites the earlier value.
	/// </summary>
	private static QuateVia.Protobuf.Analysis.ProtoDistractorData Read(QuateVia.Protobuf.Analysis.ProtoDistractorData a, ProtoReader b) {
		int i;
		while((i = b.ReadFieldHeader())>0)
		switch(i) {
			case 1: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),b);
				var x = b.ReadInt32();
				a.timesWronglySelected = x;
				break;
			}
			case 2: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),b);
				var x = b.ReadInt32();
				a.timesAppearedInAllTrials = x;
				break;
			}
			case 3: {
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),b);
				var x = b.ReadInt32();
				a.timesAppearedInCorrectTrial = x;
				break;
			}
			default:
				if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),b);
				b.SkipField();
				break;
		}
		// An empty sub-item still returns a new default record, so dictionary values built from it
		// are never null.
		if(a==null)ProtoReader.NoteObject(a=new QuateVia.Protobuf.Analysis.ProtoDistractorData(),b);
		return a;
	}

	/// <summary>
	/// Writes the per-item distractor summary, with scalar counters first and then the
	/// per-distractor map as repeated field 7.
	/// </summary>
	private static void Write(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge a, ProtoWriter b) {
		if(a.GetType()!=typeof(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge))TypeModel.ThrowUnexpectedSubtype(typeof(QuateVia.Protobuf.Analysis.ProtoItemDistractorKnowledge),a.GetType());
		{ // itemName
			var x = a.itemName;
			if(x != null) {
				ProtoWriter.WriteFieldHeader(1, WireType.String, b);
				ProtoWriter.WriteString(x, b);
			}
		}
		{ // timesAppearedAsTarget
			int x = a.timesAppearedAsTarget;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(2, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // timesCorrectAsTarget
			int x = a.timesCorrectAsTarget;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(3, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // timesAppearedAsDistractorInAllTrials
			int x = a.timesAppearedAsDistractorInAllTrials;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(4, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // timesWronglySelectedAsDistractor
			int x = a.timesWronglySelectedAsDistractor;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(5, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		{ // timesAppearedAsDistractorInCorrectTrial
			int x = a.timesAppearedAsDistractorInCorrectTrial;
			if(x != default(int)) {
				ProtoWriter.WriteFieldHeader(6, WireType.Variant, b);
				ProtoWriter.WriteInt32(x, b);
			}
		}
		// Each entry of the nested map is its own field-7 sub-item, encoded by the pair overload;
		// the order follows the dictionary's enumeration order.
		Dictionary<string,QuateVia.Protobuf.Analysis.ProtoDistractorData> x0 = a.distractorData;
		if(x0!=null)
		foreach(var y in x0) {
			ProtoWriter.WriteFieldHeader(7, WireType.String, b);
			var t = ProtoWriter.StartSubItem(null, b);
			Write(y, b);
			ProtoWriter.EndSubItem(t, b);
		}
	}
}
