/*
 * Checks two parts of the LandaVik library: JalbebexMessage decoding binary messages into an item
 * id and trigger XML, and the Event, Segment, Trigger and Field schedule classes. Bytes assembles
 * each body field by field and then prepends a header. Messages pairs each message with the id and
 * XML fragments the decoder should produce. The schedule test adds segments and triggers out of
 * order and compares the resulting order, escaping and XML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LandaVik;
using Xunit;

public class LandaVikTests
{
    /// <summary>Builds a binary message: big-endian numbers, NUL-ended strings.</summary>
    class Bytes
    {
        List<byte> data = new List<byte>();
        public Bytes S(string s) { data.AddRange(Encoding.ASCII.GetBytes(s)); data.Add(0); return this; }
        public Bytes B(int v) { data.Add((byte)v); return this; }
        public Bytes H(int v) { return B(v >> 8).B(v); }
        public Bytes I(int v) { return H(v >> 16).H(v); }

        // Item id, title, one medium, one field, the sponsor strings (empty but one), type id, location.
        public Bytes Generic(int id, int typeId)
        {
            // The expected XML keeps only cid7 from img cid7, escapes the ampersand and quotes of
            // the colour value, and lists only the non-empty Sponsor string, so every case
            // compared against generic checks these three.
            return I(id).S("Title").B(1).B(1).S("img cid7").S("http://img").H(3).S("colour").S("blue & \"green\"")
                .S("Sponsor").S("").S("").S("").S("").H(typeId).H(2);
        }
        public Bytes Question()
        {
            return S("Q?").I(30).I(10).I(0).I(1).I(2).B(2).B(0).B(2).S("yes!").S("no!").S("").S("").S("A").S("a.png").S("B").S("");
        }
        public Bytes Poll()
        {
            return S("Poll?").B(2).S("Red").S("").S("Blue").S("").I(20).I(1).I(0).I(0).I(1).I(1).B(1).B(0).S("").S("").S("").S("thanks");
        }
        public byte[] Message(int kind, int version = 4)
        {
            // The header is 18 bytes (four single bytes, two shorts, two ints and one short), so
            // the length field 18 + data.Count equals the whole message size; version is the
            // fourth byte and kind is the last header field.
            Bytes all = new Bytes().B('P').B('G').B(0).B(version).H(18 + data.Count).H(0).I(77).I(0).H(kind);
            all.data.AddRange(data);
            return all.data.ToArray();
        }
    }

    public static IEnumerable<object[]> Messages()
    {
        string generic = "<field n=\"title\" v=\"Title\"/><field n=\"medium_1_cid\" v=\"cid7\"/><field n=\"medium_url_1\" v=\"http://img\"/>"
            + "<field n=\"medium_location_1\" v=\"3\"/><field n=\"colour\" v=\"blue &amp; &quot;green&quot;\"/><field n=\"Sponsor\" v=\"Sponsor\"/><field n=\"location\" v=\"2\"/>";
        // Kind 9 is expected to give a question trigger whose duration of 30 comes from the
        // question, with the generic fields followed by the question's.
        yield return new object[] { new Bytes().Generic(101, 9).Question().Message(9), "101", new string[] { "<trigger alias=\"\" starttime=\"\" duration=\"30\" typeID=\"9\" itemID=\"101\"><fields>" + generic + "<field n=\"text\" v=\"Q?\"/><field n=\"ans_count\" v=\"2\"/>",
            "<field n=\"ans_1_correct\" v=\"0\"/><field n=\"ans_2_correct\" v=\"1\"/>", "<field n=\"ans_2_text\" v=\"B\"/><field n=\"group_part\" v=\"question\"/></fields></trigger>" } };
        yield return new object[] { new Bytes().Generic(102, 7).Poll().Message(7), "102", new string[] { "duration=\"20\" typeID=\"7\" itemID=\"102\"", "<field n=\"text\" v=\"Poll?\"/><field n=\"ans_count\" v=\"2\"/><field n=\"ans_1_text\" v=\"Red\"/>",
            "<field n=\"ans_1_correct\" v=\"1\"/>", "<field n=\"displayNumbers\" v=\"1\"/>", "<field n=\"response_participation\" v=\"thanks\"/><field n=\"group_part\" v=\"poll\"/>" } };
        // Kinds 13, 26 and 25 start with one or two extra zero shorts and yield ids ending in
        // _result, _dtreveal and _reveal, without the generic fields; the result case carries only
        // the counts 7 and 5 that follow the poll.
        yield return new object[] { new Bytes().H(0).Generic(103, 13).Poll().B(2).I(7).I(5).Message(13), "103_result", new string[] {
            "itemID=\"103\"><fields><field n=\"Answer_1_result\" v=\"7\"/><field n=\"Answer_2_result\" v=\"5\"/><field n=\"group_part\" v=\"aggregation\"/></fields>" } };
        yield return new object[] { new Bytes().Generic(104, 12).S("Owls & cats").I(15).Message(12), "104", new string[] { "duration=\"15\" typeID=\"12\" itemID=\"104\"", "<field n=\"text\" v=\"Owls &amp; cats\"/>" } };
        yield return new object[] { new Bytes().Generic(105, 15).B(1).B(1).B(0).S("ann").S("info").I(500).I(60).S("vip").S("").I(1).I(2).Message(15), "105", new string[] {
            "<field n=\"participants\" v=\"1\"/><field n=\"specialUsers\" v=\"1\"/><field n=\"leader_1_name\" v=\"ann\"/><field n=\"leader_1_userinfo\" v=\"info\"/><field n=\"leader_1_score\" v=\"500\"/><field n=\"leader_1_time\" v=\"60\"/>",
            "<field n=\"sUser_1_name\" v=\"vip\"/><field n=\"sUser_1_score\" v=\"1\"/>" } };
        // Kind 3 carries seven ints and no item, so the id is -9999 and typeID is -5, with the
        // ints as named fields such as blockId 1 and roundOffset 7.
        yield return new object[] { new Bytes().I(1).I(2).I(3).I(4).I(5).I(6).I(7).Message(3), "-9999", new string[] { "typeID=\"-5\" itemID=\"\"><fields><field n=\"blockId\" v=\"1\"/><field n=\"eventId\" v=\"2\"/>",
            "<field n=\"roundOffset\" v=\"7\"/></fields>" } };
        yield return new object[] { new Bytes().Generic(107, 4).Message(4), "-9999", new string[] { "typeID=\"4\" itemID=\"107\"><fields>" + generic + "</fields>" } };
        yield return new object[] { new Bytes().Generic(108, 29).Message(29), "108", new string[] { "typeID=\"29\" itemID=\"108\"><fields>" + generic + "</fields>" } };
        yield return new object[] { new Bytes().H(0).Generic(109, 26).Question().Message(26), "109_dtreveal", new string[] { "itemID=\"109\"><fields><field n=\"group_part\" v=\"reveal\"/></fields>" } };
        yield return new object[] { new Bytes().H(0).H(0).Generic(110, 25).Poll().B(1).I(9).Message(25), "110_reveal", new string[] { "itemID=\"110\"><fields><field n=\"group_part\" v=\"reveal\"/></fields>" } };
        // Kind 16 is expected to give a message element of type 301 instead of a trigger, with the
        // numbers as info attributes, the welcome text escaped, and login as its id.
        yield return new object[] { new Bytes().I(1).I(2).I(3).H(4).H(5).H(6).H(7).S("Welcome <b>").Message(16), "login", new string[] {
            "<message type=\"301\"><info app=\"3\" block=\"1\" playtime=\"2\" scene=\"4\" segment=\"5\" round=\"6\" roundoffset=\"7\"/>Welcome &lt;b&gt;</message>" } };
        // not protocol version 4: nothing is decoded
        yield return new object[] { new Bytes().Generic(111, 12).S("x").I(1).Message(12, 3), "111", new string[] { "<trigger alias=\"\" starttime=\"\" duration=\"\" typeID=\"\" itemID=\"\"><fields></fields></trigger>" } };
    }

    [Theory]
    [MemberData(nameof(Messages))]
    public void MessageDecodesToItemIdAndTriggerXml(byte[] message, string itemId, string[] xml)
    {
        JalbebexMessage decoded = new JalbebexMessage(message);
        Assert.Equal(itemId, decoded.getItemID());
        string text = decoded.ToString();
        foreach (string part in xml)
            Assert.Contains(part, text);
    }

    [Fact]
    public void ScheduleKeepsSegmentsInStartOrderWithTheirTriggers()
    {
        Event show = new Event("E1", "T1");
        Assert.Null(show.lookUpByID("A"));
        // B and C both start at 00:10:00, and B, added first, stays ahead. Live, spanning 00:00:01
        // to 23:59:59, is expected last and marked onthefly true even though it was given 0.
        show.addSegment(new Segment("00:10:00", "00:20:00", "B", "0"));
        show.addSegment(new Segment("00:00:00", "00:10:00", "A", "0"));
        show.addSegment(new Segment("00:10:00", "00:30:00", "C", "0"));
        show.addSegment(new Segment("00:00:01", "23:59:59", "Live", "0"));
        Assert.Equal(new string[] { "A", "B", "C", "Live" }, Array.ConvertAll(show.Segments, s => s.Id));
        Assert.Equal("true", show.lookUpByID("Live").Onthefly);
        Assert.Null(show.lookUpByID("Z"));

        Trigger quiz = new Trigger("", "00:00:30", "30", "9", "101");
        quiz.Alias = "Quiz \"1\" & 2";
        quiz.addField(new Field("text", "Who & \"why\""));
        quiz.addField(new Field("empty", ""));
        // No segment has the id 0, yet the quiz is expected in A, whose window holds its 00:00:30
        // start. It sorts after early at 00:00:05 even though it was added first.
        show.addTriggerToSegment(quiz, "0");
        show.addTriggerToSegment(new Trigger("early", "00:00:05", "10", "12", "102"), "A");
        show.addTriggerToSegment(new Trigger("late", "00:01:00", "10", "12", "103"), "C");

        // The alias was set raw and reads back escaped, and B, which got no trigger, keeps a null
        // Triggers array instead of an empty one.
        Assert.Equal(new string[] { "early", "Quiz &quot;1&quot; &amp; 2" }, Array.ConvertAll(show.Segments[0].Triggers, t => t.Alias));
        Assert.Null(show.Segments[1].Triggers);
        Assert.Equal("late", show.Segments[2].Triggers[0].Alias);
        // The field with an empty value is missing from the expected XML, and newlines separate
        // the segment tag, the triggers and the segment end.
        Assert.Contains("<segment name=\"\" ID=\"A\" starttime=\"00:00:00\" endtime=\"00:10:00\" onthefly=\"0\"><triggers>\n"
            + "<trigger alias=\"early\" starttime=\"00:00:05\" duration=\"10\" typeID=\"12\" itemID=\"102\"><fields></fields></trigger>"
            + "<trigger alias=\"Quiz &quot;1&quot; &amp; 2\" starttime=\"00:00:30\" duration=\"30\" typeID=\"9\" itemID=\"101\"><fields><field n=\"text\" v=\"Who &amp; &quot;why&quot;\"/></fields></trigger>"
            + "</triggers>\n</segment>\n", show.ToString());

        // the array properties take the assigned array, on new objects too
        Trigger trivia = new Trigger();
        trivia.Fields = new Field[] { new Field("q", "1 < 2"), new Field("a", "yes") };
        trivia.Fields = new Field[] { new Field("q", "1 < 2") };
        // The second assignment replaces the first array, leaving one field whose less-than sign
        // is escaped.
        Assert.Equal("<field n=\"q\" v=\"1 &lt; 2\"/>", Assert.Single(trivia.Fields).ToString());
        Segment extra = new Segment();
        extra.Triggers = new Trigger[] { trivia };
        Assert.Same(trivia, Assert.Single(extra.Triggers));
        Event rerun = new Event("E2", "T2");
        rerun.Segments = show.Segments;
        Assert.Equal("Live", rerun.lookUpByID("Live").Id);
    }
}
