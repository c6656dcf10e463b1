/*
 * Holds one packet of a binary protocol. An incoming buffer is copied and its 16-byte header is
 * decoded: the magic "PG", version 4, and a big-endian length, packet type, session id and
 * response id. For a PKT_MSG packet, the trigger body is then parsed into a Trigger of named
 * fields, or into an XML string for a login response. The outgoing constructor instead fills a
 * 12-byte header from a type, a session id and a payload. ToString drives the parsing: it
 * validates the buffer, decodes the header again and dispatches on the trigger type at byte 16,
 * and each setup method then walks the body with a moving offset. getItemID reads the same trigger
 * type on its own to build a lookup key without parsing the whole body.
 */
using System;
using System.Collections.Generic;

namespace LandaVik
{
    /// <summary>
    /// State is not reset between parses, so t_Data, emMessageType and loginResponseMessage keep
    /// whatever earlier ToString or getItemID calls left in them.
    /// </summary>
    public class JalbebexMessage
    {
        #region Message Type Ids

        /// <summary>
        /// These are the packet types compared against header bytes 6-7 in bufferConversion; only
        /// PKT_MSG leads to a trigger body being decoded.
        /// </summary>
        private const byte PKT_MSG = 0;
        private const byte PKT_ACK = 1;
        private const byte PKT_RESET = 2;
        private const byte PKT_SESSIONREQUEST = 6;
        private const byte PKT_SESSIONREPLY = 7;
        private const byte PKT_PING = 8;
        private const byte PKT_PONG = 9;

        #endregion

        #region Message Type
        /// <summary>
        /// The numbers are wire values read big-endian from bytes 16-17, so renumbering a member
        /// changes which packets it matches. Values with no member, such as 1, 2, 11, 14 or 21, go
        /// to the default branches and are not parsed.
        /// </summary>
        private enum triggerMessageTypes
        {
            no_message = 0,
            scene_change = 3,
            event_trigger = 4,
            login = 5,
            ping = 6,
            poll = 7,
            poll_response = 8,
            question = 9,
            question_response = 10,
            funfact = 12,
            poll_result = 13,
            leaderboard = 15,
            login_response = 16,
            boot_user = 17,
            log_user_data = 18,
            logout = 19,
            increment_points = 20,
            lost_user = 22,
            update_identity = 23,
            statistic = 24,
            /// <summary>
            /// setupDelayedPollTrigger and getItemID both place the embedded poll body four bytes
            /// later than a plain poll, at offset 20 instead of 16.
            /// </summary>
            delayed_poll_results = 25, // reveal set beginning
            /// <summary>
            /// setupDelayedTriviaTrigger and getItemID both place the embedded question body two
            /// bytes later than a plain question, at offset 18.
            /// </summary>
            delayed_trivia = 26, // reveal set beginning
            pulled_content_request = 27,
            pulled_content_error = 28,
            active_image = 29,
            reset_points = 30, // clears quiz points
            animation = 31, // animation trigger
            match = 32, // match results
            image_list = 33,
            adback = 100,
            adjury_response = 101,
            adjury_result = 102,
            adback_button_click = 103,
            adback_email_request = 104
        }
        #endregion

        #region Buffer Offsets
        /// <summary>
        /// This is a private copy of the caller's array. Parsing reverses byte ranges in it in
        /// place and always restores them before moving on.
        /// </summary>
        private byte[] jalbebexBufferIn = null;		// This is a byte buffer for the in comming messages.
        private byte[] header = null;				// This is a byte buffer for the message header.
        private byte[] message = null;				// This is the message payload.
        /// <summary>
        /// For outgoing messages this is set from the payload size. For incoming ones
        /// validateAndSetLength sets it from header bytes 4-5, even when the validation then fails.
        /// </summary>
        private int length;							// Length of the Header + message buffer Length
        private long sessionID;						// Header Session ID
        private long responseID;					// Header Response ID
        /// <summary>
        /// sID and rID are allocated once and reused by every later decodeHeader call. They keep
        /// the bytes in wire (big-endian) order.
        /// </summary>
        private byte[] sID = null;					// This is a byte buffer for the Session Id.
        private byte[] rID = null;					// This is a byte buffer for the Response Id.
        private short version = 0;					// This is the protocol version.
        /// <summary>
        /// Packet type from header bytes 6-7, compared against the PKT_ constants.
        /// </summary>
        private int type;							// This is the JalbebexMessage type. This is where the type buffer Index will be stored.
        /// <summary>
        /// Trigger type from bytes 16-17. It stays 0 until decodeTrigger or getItemID reads it.
        /// </summary>
        private int emMessageType;				    // This is the enum piece of the JalbebexMessage type. This is where the type buffer Index will be stored.
        private string itemID;                      // This is the message id of the trigger. Normally a 4 byte buffer right after the header.
        /// <summary>
        /// Every setup method adds its fields to this one instance, and getItemID and ToString
        /// share it.
        /// </summary>
        private Trigger t_Data = new Trigger();     // This holds the Values of the Trigger xml.
        /// <summary>
        /// Only setupLoginResponse fills this, and ToString returns it only when emMessageType is
        /// login_response.
        /// </summary>
        private string loginResponseMessage = "";   // This holds the login relsponse.
        #endregion

        #region Constructors
        /// <summary>
        /// jalbebexBufferIn stays null here. ToString therefore skips parsing and returns the empty
        /// Trigger's text, and getItemID throws on the null buffer.
        /// </summary>
        public JalbebexMessage()
        {
            header = new byte[12];
            message = new byte[4];
        }

        /// <summary>
        /// Builds an outgoing message.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="id"></param>
        /// <param name="msg"></param>
        public JalbebexMessage(int t, long id, byte[] msg)
        {
            header = new byte[12];

            // The payload is copied, so the caller may reuse its array afterwards.
            message = new byte[msg.Length];
            msg.CopyTo(message, 0);

            // The length counts the 12-byte header plus the payload, so a 20-byte payload gives
            // 32. Convert.ToInt16 throws OverflowException once the total exceeds 32767.
            length = System.Convert.ToInt16(header.Length + message.Length);
            sessionID = id;
            // Version 4 is the only version validateAndSetLength accepts on the receiving side.
            version = 4;
            type = t;
            // This must run last, because generateHeader reads length, type, sessionID and version
            // from the fields set above.
            generateHeader();
        }

        /// <summary>
        /// Wraps an incoming buffer.
        /// </summary>
        /// <param name="buff"></param>
        public JalbebexMessage(byte[] buff)
        {
            jalbebexBufferIn = new byte[buff.Length];
            buff.CopyTo(jalbebexBufferIn, 0);

            decodeHeader(jalbebexBufferIn);
        }
        #endregion

        #region Setup Message Methods
        /// <summary>
        /// Writes the 12-byte outgoing header: magic "PG", a zero byte, the version, then length,
        /// type and session id. Incoming buffers carry a further 4-byte response id at bytes 12-15,
        /// which is not written here.
        /// </summary>
        private void generateHeader()
        {
            header[0] = System.Convert.ToByte('P');
            header[1] = System.Convert.ToByte('G');
            // validateAndSetLength never checks this byte.
            header[2] = 0;
            header[3] = System.Convert.ToByte(version);

            // Length, type and session id go out big-endian, as decodeHeader reads them.
            byte[] b = System.BitConverter.GetBytes((short)length);
            if (System.BitConverter.IsLittleEndian)
                Array.Reverse(b);
            // A length of 32 becomes the bytes 0x00 0x20 after the swap, so header[4]=0x00 and
            // header[5]=0x20.
            header[4] = b[0];
            header[5] = b[1];

            b = System.BitConverter.GetBytes((short)type);
            if (System.BitConverter.IsLittleEndian)
                Array.Reverse(b);
            header[6] = b[0];
            header[7] = b[1];

            // The cast keeps only the low 32 bits of the long session id, because the header has
            // four bytes for it.
            b = System.BitConverter.GetBytes((int)sessionID);
            if (System.BitConverter.IsLittleEndian)
                Array.Reverse(b);
            header[8] = b[0];
            header[9] = b[1];
            header[10] = b[2];
            header[11] = b[3];
        }
        #endregion

        #region Validate methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        private bool validateAndSetLength(byte[] buff)
        {
            // Reads the declared length big-endian from bytes 4-5. On little-endian machines the
            // pair is swapped in place, read, and swapped back so the buffer is left unchanged.
            if (System.BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff, 4, 2);
                // The wire bytes 00 20 give a length of 32.
                length = BitConverter.ToInt16(buff, 4);
                Array.Reverse(buff, 4, 2);
            }
            else
                length = BitConverter.ToInt16(buff, 4);

            // Accepts only the "PG" magic and version 4, and only a buffer that holds at least the
            // declared number of bytes. Byte 2 is not checked.
            if (buff[0] == 'P' && buff[1] == 'G' && 
                buff[3] == 4 && buff.Length >= length)
                return true;
            return false;
        }
        #endregion

        #region Decode methods
        /// <summary>
        /// Needs at least 16 bytes, or the reads of bytes 12-15 throw IndexOutOfRangeException. The
        /// method is called from the constructor, from bufferConversion and from getItemID's
        /// scene_change case.
        /// </summary>
        private void decodeHeader(byte[] buff)
        {
            if (sID == null)
                sID = new byte[4];
            if (rID == null)
                rID = new byte[4];

            // The ids are copied in wire order so that SID and RID expose the raw header bytes.
            sID[0] = buff[8];
            sID[1] = buff[9];
            sID[2] = buff[10];
            sID[3] = buff[11];
            rID[0] = buff[12];
            rID[1] = buff[13];
            rID[2] = buff[14];
            rID[3] = buff[15];

            // Each value is byte-swapped only long enough to convert it, then swapped back. This
            // keeps both buff and the sID/rID arrays in wire order, so the wire bytes 00 00 01 00
            // give a sessionID of 256.
            if (System.BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff, 6, 2);
                type = BitConverter.ToInt16(buff, 6);
                Array.Reverse(buff, 6, 2);
                Array.Reverse(sID, 0, sID.Length);
                sessionID = System.BitConverter.ToInt32(sID, 0);
                Array.Reverse(sID, 0, sID.Length);
                Array.Reverse(rID, 0, rID.Length);
                responseID = System.BitConverter.ToInt32(rID, 0);
                Array.Reverse(rID, 0, rID.Length);
            }
            else
            {
                type = BitConverter.ToInt16(buff, 6);
                sessionID = BitConverter.ToInt32(sID, 0);
                responseID = System.BitConverter.ToInt32(rID, 0);
            }
        }

        /// <summary>
        /// Returns the new index 
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="index"></param>
        /// <param name="saveTo"></param>
        /// <returns></returns>
        private int getGPIString(byte[] buff, int index, ref string saveTo)
        {
            // Reads a zero-terminated ASCII string starting at index. With 'h','i',0 at index 20,
            // the loop stops with index 23 and the string is the 23-20-1=2 bytes "hi". Without a
            // zero byte before the end of buff, the read throws IndexOutOfRangeException.
            int s = index;
            bool b = true;
            do
            {
                if (System.BitConverter.IsLittleEndian)
                {
                    if (buff[index] == (byte)0)
                        b = false;
                }
                else
                {
                    if (buff[index] == (byte)0)
                        b = false;
                }
                ++index;
            } while (b != false);

            // The terminator itself is excluded from the string. Bytes outside ASCII decode as
            // '?'.
            if (index - s >= 1)
                saveTo = System.Text.Encoding.ASCII.GetString(buff, s, index - s - 1 );
            else
                saveTo = "";

            // The returned offset is one past the terminator, which is where the next field
            // starts.
            return index;
        }

        /// <summary>
        /// The input string controls what this function should input from the buffer.
        /// 's'     == Value should be a string
        /// '1'     == Value should be an integer 8 bit (byte).
        /// '2'     == Value should be an integer 16 bit (short).
        /// '4'     == Value should be an integer 32 bit (int).
        /// </summary>
        /// <param name="n"></param>
        /// <param name="buff"></param>
        /// <param name="i"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private int readValuesToStrings(string n, byte[] buff, int i, string[] dst)
        {
            // Reads dst.Length values in sequence, taking one format character of n for each slot.
            // n must be at least that long, or Substring throws ArgumentOutOfRangeException. A
            // character outside s, S, 1, 2 and 4 leaves its slot untouched and does not advance i.
            for (int N = 0; N < dst.Length; ++N)
            {
                switch (n.Substring(N, 1))
                {
                    case "s":
                    case "S":
                    {
                        i = getGPIString(buff, i, ref dst[N]);
                        break;
                    }

                    // A single byte reads as unsigned, 0 to 255.
                    case "1":
                    {
                        // Set the pointer.
                        dst[N] = buff[i].ToString();
                        i++;
                        break;
                    }

                    // Two bytes read as a signed big-endian short, so FF FE gives "-2". The buffer
                    // is restored after the swap.
                    case "2":
                    {
                        // If the memory is stored little endian then byteswap it.
                        if (System.BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(buff, i, 2);
                            dst[N] = BitConverter.ToInt16(buff, i).ToString();
                            Array.Reverse(buff, i, 2);
                        }
                        else
                            dst[N] = BitConverter.ToInt16(buff, i).ToString();
                        i += 2;
                        break;
                    }

                    // Four bytes read as a signed big-endian int, so 00 00 01 2C gives "300".
                    case "4":
                    {
                        // If the memory is stored little endian then byteswap it.
                        if (System.BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(buff, i, 4);
                            dst[N] = BitConverter.ToInt32(buff, i).ToString();
                            Array.Reverse(buff, i, 4);
                        }
                        else
                            dst[N] = BitConverter.ToInt32(buff, i).ToString();
                        i += 4;
                        break;
                    }
                }
            }
            // This is the offset just past the last value read, which callers pass on to the next
            // read.
            return i;
        }//readValuesToString

        /// <summary>
        /// The input string controls what this function should input from the buffer.
        /// 's'     == Value should be a string
        /// '1'     == Value should be an integer 8 bit (byte).
        /// '2'     == Value should be an integer 16 bit (short).
        /// '4'     == Value should be an integer 32 bit (int).
        /// </summary>
        /// <param name="n"></param>
        /// <param name="buff"></param>
        /// <param name="i"></param>
        /// <param name="dst"></param>
        /// <param name="sDst"></param>
        /// <returns></returns>
        private int readValue(string n, byte[] buff, int i, ref int dst, ref string sDst)
        {
            // A single-value form of readValuesToStrings. A string goes to sDst and leaves dst
            // alone, while a number goes to dst. An unknown format returns i without reading
            // anything.
            switch (n)
            {
                case "s":
                case "S":
                    {
                        i = getGPIString(buff, i, ref sDst);
                        return i;
                    }

                case "1":
                    {
                        // Set the pointer.
                        dst =  buff[i];
                        return i + 1;
                    }

                case "2":
                    {
                        // If the memory is stored little endian then byteswap it.
                        if (System.BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(buff, i, 2);
                            dst = BitConverter.ToInt16(buff, i);
                            Array.Reverse(buff, i, 2);
                        }
                        else
                            dst = BitConverter.ToInt16(buff, i);
                        return i + 2;
                    }

                case "4":
                    {
                        // If the memory is stored little endian then byteswap it.
                        if (System.BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(buff, i, 4);
                            dst = BitConverter.ToInt32(buff, i);
                            Array.Reverse(buff, i, 4);
                        }
                        else
                            dst = BitConverter.ToInt32(buff, i);
                        return i + 4;
                    }
            }
            return i;
        }//readValuesToString

        /// <summary>
        /// Returns the trigger id in a string format.
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="hOffset"></param>
        /// <returns></returns>
        private string lookupID(byte[] buff, int hOffset)
        {
            // Skips the 2-byte trigger type at hOffset and reads the big-endian int that follows.
            // The id bytes 00 00 01 2C at hOffset+2 return "300".
            int i1 = 0;
            int i = hOffset;
            int t = i;
            string s1 = "";

            // Increment the pointer 2 to point at the trigger id.
            t += 2;

            // Read the trigger message id.
            t = readValue("4", buff, t, ref i1, ref s1);
            return i1.ToString();
        }
        #endregion

        #region Message Set Up
        /// <summary>
        /// Reads the content shared by all content triggers.
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="hOffset"></param>
        private int setupGenericContent(byte[] buff, int hOffset)
        {
            // Parses the block shared by content triggers, starting at hOffset. The block holds
            // the 2-byte type, a 4-byte item id, a title, a media count byte and a field count
            // byte, then the media and the name/value fields. After these come sponsor, sponsor
            // image, sponsor URL, pulled-content name and request id strings, then a 2-byte type
            // id and a 2-byte location.
            string s2 = "";
            string s3 = "";
            string s4 = "";
            int i2 = 0;
            int numMed = 0;
            int numFields = 0;
            int i = hOffset;
            int t = i;
            // This local shadows the length field, so the header length stays untouched. String
            // reads never write to it.
            int length = 0;
            string str = "";

            // Increment the pointer 2 to point at the trigger id.
            t += 2;

            // Read the trigger message id.
            t = readValue("4", buff, t, ref i2, ref str);
            // The id here is the same value lookupID returns for this block's offset.
            t_Data.ItemID = i2.ToString();

            // Set the title.
            t = readValue("s", buff, t, ref length, ref s2);
            Field cField = new Field("title", s2);
            t_Data.addField(cField);
            // Get the number of media objects.
            t = readValue("1", buff, t, ref numMed, ref str);

            // Get the number of fields.
            t = readValue("1", buff, t, ref numFields, ref str);
            string[] tempARR;
            // Each medium is a string, a URL string and a 2-byte location, and there can be up to
            // 255 media.
            for (int N = 0; N < numMed; ++N)
            {
                t = readValue("s", buff, t, ref length, ref s3);

                // We only need the Cid.
                tempARR = new string[2];
                char[] tokens = { ' ' };
                // Splits at the first space only, so "img 1234" keeps "1234" and "a b c" keeps "b
                // c". A string with no space yields a one-element array, and the next line then
                // throws IndexOutOfRangeException.
                tempARR = s3.Split(tokens, 2);
                s3 = tempARR[1];

                // The index sits in a different place in the cid key than in the url and location
                // keys, so consumers must match these exact names.
                cField   = new Field("medium_" + (N + 1) + "_cid", s3);
                t_Data.addField(cField);
                t = readValue("s", buff, t, ref length, ref s3);
                cField = new Field("medium_url_" + (N + 1), s3);
                t_Data.addField(cField);
                t = readValue("2", buff, t, ref i2, ref str);
                s3 = i2.ToString();
                cField = new Field("medium_location_" + (N + 1), s3);
                t_Data.addField(cField);
            }


            // Both the field name and its value come from the packet, so the sender chooses these
            // Trigger keys.
            for (int N = 0; N < numFields; ++N)
            {
                t = readValue("s", buff, t, ref length, ref s3);
                t = readValue("s", buff, t, ref length, ref s4);
                cField = new Field(s3, s4);
                t_Data.addField(cField);
            }
            // Get the sponsor.
            t = readValue("s", buff, t, ref length, ref s3);
            cField = new Field("Sponsor", s3);
            t_Data.addField(cField);
            // Get the sponsor image.
            t = readValue("s", buff, t, ref length, ref s3);
            cField = new Field("SponsorImage", s3);
            t_Data.addField(cField);
            // Get the sponsor url
            t = readValue("s", buff, t, ref length, ref s3);
            cField = new Field("SponsorURL", s3);
            t_Data.addField(cField);

            //get pulled_content STRING NAME
            t = readValue("s", buff, t, ref length, ref s3);
            cField = new Field("pulledContentName", s3);
            t_Data.addField(cField);

            //get pulled_content STRING reqiest_id
            t = readValue("s", buff, t, ref length, ref s3);
            cField = new Field("pulledContentRequestId", s3);
            t_Data.addField(cField);

            // Get the message type id
            t = readValue("2", buff, t, ref i2, ref str);
            // This type id is a value inside the body and is separate from the trigger type at
            // bytes 16-17.
            t_Data.TypeID = i2.ToString();

            //get the location id
            t = readValue("2", buff, t, ref i2, ref str);
            s3 = i2.ToString();
            cField = new Field("location", s3);
            t_Data.addField(cField);

            // The returned offset points at the first byte after the location, where each
            // trigger's own data begins.
            return t;
        }//setupGenericContent

        /// <summary>
        /// Fun Fact Trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupFunFact(byte[] buff)
        {
            Field cField = null;
            string str = "";
            int length = 0;
            string str2 = "";
            // The fun fact body follows the shared block, as a text string and a 4-byte duration.
            int i = setupGenericContent(buff, 16);
            int i2 = 0;

            // Get the funfact text.
            i = readValue("s", buff, i, ref length, ref str);
            cField = new Field("text", str);
            t_Data.addField(cField);

            // Get the duration.
            i = readValue("4", buff, i, ref i2, ref str2);
            t_Data.Duration = i2.ToString();

            return i;
        }

        /// <summary>
        /// Login Response Trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupLoginResponse(byte[] buff)
        {
            // Login responses have no shared content block. Their values start right after the
            // 2-byte trigger type at byte 16.
            int i = 16;
            int t = i;
            t += 2;
            string[] strA = new string[8];

            loginResponseMessage = "<message type=\"301\"><info app=\"";

            // Get all the info
            t = readValuesToStrings("4442222s", buff, t, strA);

            // The wire order does not match the attribute order. The third int becomes app, the
            // first becomes block and the second becomes playtime, and the four shorts follow as
            // scene, segment, round and roundoffset.
            loginResponseMessage += strA[2] + "\" block=\"";
            loginResponseMessage += strA[0] + "\" playtime=\"";
            loginResponseMessage += strA[1] + "\" scene=\"";
            loginResponseMessage += strA[3] + "\" segment=\"";
            loginResponseMessage += strA[4] + "\" round=\"";
            loginResponseMessage += strA[5] + "\" roundoffset=\"";
            loginResponseMessage += strA[6] + "\"/>";
            // Only the string text is escaped, because the other values are decimal numbers and
            // cannot break the XML.
            loginResponseMessage += System.Security.SecurityElement.Escape(strA[7]) + "</message>";

            return t;
        }

        /// <summary>
        /// Scene Change Trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupSceneChangeTrigger(byte[] buff)
        {
            // Scene changes also skip the shared block, and read seven 4-byte ints straight after
            // the trigger type.
            int i = 16;
            int t = i;
            t += 2;
            string[] strA = new string[7];

            // Get all the info
            // 'scene_trigger_id' in @db.u32, #
            // 'event_trigger_id' in @db.u32, #
            // 'users_playtime_id' in @db.u32, #
            // 'segment' in @db.u32, #
            // 'scene' in @db.u32, #
            // 'round' in @db.u32 #
            // 'round_offset' in @db.u32

            t = readValuesToStrings("4444444", buff, t, strA);

            // Fields map in wire order: the first int is blockId and the seventh is roundOffset.
            Field cField = new Field("blockId", strA[0]);
            t_Data.addField(cField);
            cField = new Field("eventId", strA[1]);
            t_Data.addField(cField);
            cField = new Field("playtimeId", strA[2]);
            t_Data.addField(cField);
            cField = new Field("segment", strA[3]);
            t_Data.addField(cField);
            cField = new Field("scene", strA[4]);
            t_Data.addField(cField);
            cField = new Field("round", strA[5]);
            t_Data.addField(cField);
            cField = new Field("roundOffset", strA[6]);
            t_Data.addField(cField);

            // The type id is fixed here rather than read from the packet.
            t_Data.TypeID = "-5";

            return t;
        }

        /// <summary>
        /// Event Change Trigger
        /// </summary>
        /// <param name="buff"></param>
        private int setupEventChangeTrigger(byte[] buff)
        {
            //setting up the base data
            int t = setupGenericContent(buff, 16);
            // Event triggers carry only the shared block, and this returns the offset just past
            // it.
            return t;
        }

        /// <summary>
        /// Poll Trigger
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="fromReveal"></param>
        private int setupPollTrigger(byte[] buff, int fromReveal)
        {
            // fromReveal is the number of bytes placed before the shared block. Plain polls pass
            // 0, poll results pass 2 and delayed polls pass 4.
            Field cField = null;
            int i = setupGenericContent(buff, 16 + fromReveal);
            string[] strA = new string[2];

            // setup question 'text'
            i = readValuesToStrings("s1", buff, i, strA);
            cField = new Field("text", strA[0]);
            t_Data.addField(cField);
            cField = new Field("ans_count", strA[1]);
            t_Data.addField(cField);
            int numAns = Convert.ToInt32(strA[1]);

            // Get all the confic and specific data.
            for (int N = 0; N < numAns; ++N)
            {
                // For polls the answer text and image pairs come before the scoring values, the
                // reverse of setupQuestionTrigger.
                i = readValuesToStrings("ss", buff, i, strA);
                cField = new Field("ans_" + (N + 1) + "_text", strA[0]);
                t_Data.addField(cField);
                cField = new Field("ans_" + (N + 1) + "_image", strA[1]);
                t_Data.addField(cField);
            }

            // Get the question values.
            strA = new string[12];

            // The slots hold the duration, four point values, the correct answer number, the
            // displayNumbers and is-delayed bytes, and four response strings.
            i = readValuesToStrings("44444411ssss", buff, i, strA);
            t_Data.Duration = strA[0];
            cField = new Field("points_correct", strA[1]);
            t_Data.addField(cField);
            cField = new Field("points_incorrect", strA[2]);
            t_Data.addField(cField);
            cField = new Field("points_no-answer", strA[3]);
            t_Data.addField(cField);
            cField = new Field("points_participation", strA[4]);
            t_Data.addField(cField);
            // The answer number is compared as text against 1..numAns. With "2" and three answers
            // this gives ans_1_correct=0, ans_2_correct=1 and ans_3_correct=0. A value of 0 or
            // above numAns marks every answer 0.
            for (int N = 0; N < numAns; ++N)
                if (strA[5].Equals(Convert.ToString(N + 1)))
                {
                    cField = new Field("ans_" + (N + 1) + "_correct", "1");
                    t_Data.addField(cField);
                }
                else
                {
                    cField = new Field("ans_" + (N + 1) + "_correct", "0");
                    t_Data.addField(cField);
                }
            cField = new Field("displayNumbers", strA[6]);
            t_Data.addField(cField);
            cField = new Field("is-delayed", strA[7]);
            t_Data.addField(cField);
            cField = new Field("response_correct", strA[8]);
            t_Data.addField(cField);
            cField = new Field("response_incorrect", strA[9]);
            t_Data.addField(cField);
            cField = new Field("response_no-answer", strA[10]);
            t_Data.addField(cField);
            cField = new Field("response_participation", strA[11]);
            t_Data.addField(cField);

            cField = new Field("group_part", "poll");
            t_Data.addField(cField);

            return i;
        }

        /// <summary>
        /// Question/Trivia Trigger
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="fromReveal"></param>
        private int setupQuestionTrigger(byte[] buff, int fromReveal)
        {
            // Questions keep the text and scoring values ahead of the answer pairs.
            Field cField = null;
            int i = setupGenericContent(buff, 16 + fromReveal);
            string[] strA = new string[13];

            // setup question 'text'
            i = readValuesToStrings("s44444111ssss", buff, i, strA);
            cField = new Field("text", strA[0]);
            t_Data.addField(cField);
            cField = new Field("ans_count", strA[8]);
            t_Data.addField(cField);
            // The answer count is slot 8 here, not slot 1 as in the poll layout.
            int numAns = Convert.ToInt32(strA[8]);

            t_Data.Duration = strA[1];
            cField = new Field("points_correct", strA[2]);
            t_Data.addField(cField);
            cField = new Field("points_incorrect", strA[3]);
            t_Data.addField(cField);
            cField = new Field("points_no-answer", strA[4]);
            t_Data.addField(cField);
            cField = new Field("points_participation", strA[5]);
            t_Data.addField(cField);
            for (int N = 0; N < numAns; ++N)
                if (strA[6].Equals(Convert.ToString(N + 1)))
                {
                    cField = new Field("ans_" + (N + 1) + "_correct", "1");
                    t_Data.addField(cField);
                }
                else
                {
                    cField = new Field("ans_" + (N + 1) + "_correct", "0");
                    t_Data.addField(cField);
                }
            cField = new Field("is-delayed", strA[7]);
            t_Data.addField(cField);
            cField = new Field("response_correct", strA[9]);
            t_Data.addField(cField);
            cField = new Field("response_incorrect", strA[10]);
            t_Data.addField(cField);
            cField = new Field("response_no-answer", strA[11]);
            t_Data.addField(cField);
            cField = new Field("response_participation", strA[12]);
            t_Data.addField(cField);

            strA = new string[2];
            // The answer pairs are read only after all the scoring values, using the count taken
            // above.
            for (int N = 0; N < numAns; ++N)
            {
                i = readValuesToStrings("ss", buff, i, strA);
                cField = new Field("ans_" + (N + 1) + "_text", strA[0]);
                t_Data.addField(cField);
                cField = new Field("ans_" + (N + 1) + "_image", strA[1]);
                t_Data.addField(cField);
            }

            cField = new Field("group_part", "question");
            t_Data.addField(cField);

            return i;
        }

        /// <summary>
        /// Pull Results A from JalbebexMessage. Builds the Trigger formating. 
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="revealOffset">Size of delayed-result data from begining of packet up through buff pointer.</param>
        private int setupPollResultsTrigger(byte[] buff, int revealOffset)
        {
            Field cField = null;
            // The embedded poll starts 2 bytes further in than revealOffset alone would place it,
            // so a plain poll result parses the poll's shared block at 18 and a delayed one at 20.
            int i = setupPollTrigger(buff,(2+revealOffset));
            string[] strA = new string[1];

            // setup question 'text'
            t_Data.Fields = null;
            // After the embedded poll comes a 1-byte answer count, followed by one 4-byte tally
            // per answer.
            i = readValuesToStrings("1", buff, i, strA);
            int numAns = Convert.ToInt32(strA[0]);
            for (int N = 0; N < numAns; ++N)
            {
                i = readValuesToStrings("4", buff, i, strA);
                // These keys start with a capital A, unlike the ans_ keys that polls and questions
                // use.
                cField = new Field("Answer_" + (N+1) + "_result", strA[0]);
                t_Data.addField(cField);
            }

            cField = new Field("group_part", "aggregation");
            t_Data.addField(cField);
            return i;
        }

        /// <summary>
        /// LeaderBoard Trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupLeaderboardTrigger(byte[] buff)
        {
            int numAns = 0;
            int numSpecialUsers = 0;
            Field cField = null;
            int i = setupGenericContent(buff, 16);
            string[] strA = new string[3];

            // Three single bytes follow the shared block. The first is the participant count and
            // the second the special-user count.
            i = readValuesToStrings("111", buff, i, strA);
            cField = new Field("participants", strA[0]);
            t_Data.addField(cField);
            cField = new Field("specialUsers", strA[1]);
            t_Data.addField(cField);

            numAns = Convert.ToInt32(strA[0]);
            numSpecialUsers = Convert.ToInt32(strA[1]);
            strA = new string[4];
            for (int N = 0; N < numAns; ++N)
            {
                // Each leader and each special user is read as a name string, a userinfo string, a
                // 4-byte score and a 4-byte time.
                i = readValuesToStrings("ss44", buff, i, strA);
                cField = new Field("leader_" + (N + 1) + "_name", strA[0]);
                t_Data.addField(cField);
                cField = new Field("leader_" + (N + 1) + "_userinfo", strA[1]);
                t_Data.addField(cField);
                cField = new Field("leader_" + (N + 1) + "_score", strA[2]);
                t_Data.addField(cField);
                cField = new Field("leader_" + (N + 1) + "_time", strA[3]);
                t_Data.addField(cField);
            }
            for (int N = 0; N < numSpecialUsers; ++N)
            {
                i = readValuesToStrings("ss44", buff, i, strA);
                cField = new Field("sUser_" + (N + 1) + "_name", strA[0]);
                t_Data.addField(cField);
                cField = new Field("sUser_" + (N + 1) + "_userinfo", strA[1]);
                t_Data.addField(cField);
                cField = new Field("sUser_" + (N + 1) + "_score", strA[2]);
                t_Data.addField(cField);
                cField = new Field("sUser_" + (N + 1) + "_time", strA[3]);
                t_Data.addField(cField);
            }

            return i;
        }

        /// <summary>
        /// Returns the Delayed_trivia trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupDelayedTriviaTrigger(byte[] buff)
        {
            Field cField = null;

            // The embedded question's shared block starts at 18, two bytes after the normal
            // trigger start.
            int i = setupQuestionTrigger(buff, 2);

            t_Data.Fields = null;

            // Fields was assigned null on the line above, and then the reveal marker is added.
            cField = new Field("group_part", "reveal");
            t_Data.addField(cField);
            
            return i;
        }

        /// <summary>
        /// Returns the Delayed_poll trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupDelayedPollTrigger(byte[] buff)
        {
            Field cField = null;

            // Passing 2 places the poll's shared block at 20.
            int i = setupPollResultsTrigger(buff, 2);

            t_Data.Fields = null;

            cField = new Field("group_part", "reveal");
            t_Data.addField(cField);

            return i;
        }

        /// <summary>
        /// Active Image Trigger.
        /// </summary>
        /// <param name="buff"></param>
        private int setupActiveImageTrigger(byte[] buff)
        {
            // Active image triggers carry only the shared block.
            int i = setupGenericContent(buff, 16);

            return i;
        }
        #endregion

        #region Decode Buffer
        private void decodeTrigger(byte[] buff)
        {
            // The trigger type is at offset 16, straight after the 16-byte header.
            int i = 16;
            int i2 = 0;

            // Get the message index
            if (System.BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff, i, 2);
                i2 = BitConverter.ToInt16(buff, i);
                Array.Reverse(buff, i, 2);
                emMessageType = i2;
            }
            else
            {
                i2 = BitConverter.ToInt16(buff, i);
                emMessageType = i2;
            }

            // The return offsets are discarded. Types with an empty case parse no body, so t_Data
            // and loginResponseMessage keep whatever they held before.
            switch ((triggerMessageTypes)i2)
            {
                case triggerMessageTypes.animation:
                    break;
                case triggerMessageTypes.pulled_content_error:
                    break;
                case triggerMessageTypes.pulled_content_request:
                    break;

                case triggerMessageTypes.boot_user:
                    break;
                case triggerMessageTypes.log_user_data:
                    break;
                case triggerMessageTypes.logout:
                    break;
                case triggerMessageTypes.lost_user:
                    break;
                case triggerMessageTypes.no_message:
                    break;
                case triggerMessageTypes.login:
                    break;
                case triggerMessageTypes.login_response:
                    setupLoginResponse(buff);
                    break;
                case triggerMessageTypes.ping:
                    break;
                case triggerMessageTypes.poll_response:
                    break;
                case triggerMessageTypes.question_response:
                    break;
                case triggerMessageTypes.reset_points:
                    break;

                case triggerMessageTypes.update_identity:
                    break;
                case triggerMessageTypes.image_list:
                    break;
                case triggerMessageTypes.statistic:
                    break;
                case triggerMessageTypes.increment_points:
                    break;

                case triggerMessageTypes.adjury_response:
                    break;
                case triggerMessageTypes.adback:
                    break;
                case triggerMessageTypes.adjury_result:
                    break;
                case triggerMessageTypes.adback_button_click:
                    break;
                case triggerMessageTypes.adback_email_request:
                    break;
                case triggerMessageTypes.match:
                    break;
                case triggerMessageTypes.delayed_poll_results:
                    setupDelayedPollTrigger(buff);
                    break;
                case triggerMessageTypes.delayed_trivia:
                    setupDelayedTriviaTrigger(buff);
                    break;
                case triggerMessageTypes.active_image:
                    setupActiveImageTrigger(buff);
                    break;
                case triggerMessageTypes.scene_change:
                    setupSceneChangeTrigger(buff);
                    break;
                case triggerMessageTypes.event_trigger:
                    setupEventChangeTrigger(buff);
                    break;
                case triggerMessageTypes.poll:
                    setupPollTrigger(buff, 0);
                    break;
                case triggerMessageTypes.question:
                    setupQuestionTrigger(buff, 0);
                    break;
                case triggerMessageTypes.funfact:
                    setupFunFact(buff);
                    break;
                case triggerMessageTypes.poll_result:
                    setupPollResultsTrigger(buff, 0);
                    break;
                case triggerMessageTypes.leaderboard:
                    setupLeaderboardTrigger(buff);
                    break;
                default:
                    // Unkown Message Type.
                    break;
            }
        }
        /// <summary>
        /// Pull out the message Jalbebex Item.id from in jalbebexBufferIn buffer.
        /// </summary>
        /// <returns>Message Item Id.</returns>
        public string getItemID()
        {
            // Reads the trigger type directly from the stored buffer, with no validation first. It
            // needs an instance built from an incoming buffer of at least 22 bytes for the id
            // reads.
            int hOffset = 16;
            int i2 = 0;
            byte[] buff = jalbebexBufferIn;

            // Get the message index
            if (System.BitConverter.IsLittleEndian)
            {
                Array.Reverse(buff, hOffset, 2);
                i2 = BitConverter.ToInt16(buff, hOffset);
                Array.Reverse(buff, hOffset, 2);
                emMessageType = i2;
            }
            else
            {
                i2 = BitConverter.ToInt16(buff, hOffset);
                emMessageType = i2;
            }

            // Each id offset matches where the setup methods find the shared block. With id 300 a
            // poll_result returns "300_result", a delayed poll "300_reveal" and delayed trivia
            // "300_dtreveal".
            switch ((triggerMessageTypes)i2)
            {
                case triggerMessageTypes.scene_change:
                    // This re-decodes the header and then falls through to the "-9999" return, so
                    // scene changes get no item key.
                    decodeHeader(jalbebexBufferIn);
                    break;
                case triggerMessageTypes.event_trigger:
                    break;
                case triggerMessageTypes.poll:
                    return lookupID(buff, hOffset);
                case triggerMessageTypes.question:
                    return lookupID(buff, hOffset);
                case triggerMessageTypes.funfact:
                    return lookupID(buff, hOffset);
                case triggerMessageTypes.login_response:
                    return "login";
                case triggerMessageTypes.poll_result:
                    // The id of a poll result sits 2 bytes later, because its shared block starts
                    // at 18.
                    return lookupID(buff, hOffset + 2) + "_result";
                case triggerMessageTypes.leaderboard:
                    return lookupID(buff, hOffset);
                case triggerMessageTypes.delayed_poll_results:
                    // Delayed poll results place the block at 20, so the id is read at 22.
                    return lookupID(buff, hOffset + 4) + "_reveal";
                case triggerMessageTypes.delayed_trivia:
                    return lookupID(buff, hOffset + 2) + "_dtreveal";
                case triggerMessageTypes.active_image:
                    return lookupID(buff, hOffset);
                default:
                    break;
            }
            // This is the fallback for every type that has no key, including event_trigger and
            // unknown values.
            return "-9999";
        }

        /// <summary>
        /// Does nothing for a null buffer or one that fails validation. Otherwise it decodes the
        /// header and parses the trigger body for PKT_MSG packets only.
        /// </summary>
        private void bufferConversion(byte[] buff)
        {
            // A message built here rather than received has no buffer to convert.
            if (buff != null && validateAndSetLength(buff))
            {
                // The header is decoded again here even though the constructor already decoded it,
                // so type is current for the switch below.
                decodeHeader(buff);

                switch (Type)
                {
                    case PKT_MSG:
                        decodeTrigger(buff);
                        break;
                    case PKT_ACK:
                        break;
                    case PKT_RESET:
                        break;
                    case PKT_SESSIONREQUEST:
                        break;
                    case PKT_SESSIONREPLY:
                        break;
                    case PKT_PING:
                        break;
                    case PKT_PONG:
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        public override string ToString()
        {
            // Parsing runs on every call and adds to the same t_Data instance. If nothing is
            // parsed, emMessageType keeps its earlier value, which is 0 unless getItemID ran.
            bufferConversion(jalbebexBufferIn);
            triggerMessageTypes messageType = (triggerMessageTypes)emMessageType;

            switch (messageType)
            {
                case triggerMessageTypes.login_response:
                    return loginResponseMessage;
                default:
                    return t_Data.ToString();
            }
        }

        #region Accessors and Mutators
        public int Type
        {
            get
            {
                return type;
            }
            // The setter discards the value, as does every setter in this region. These values
            // come only from the constructors and decoding.
            set
            {

            }
        }

        public int Length
        {
            get
            {
                // For incoming buffers this is 0 until validateAndSetLength runs inside ToString.
                return length;
            }
            set
            {

            }
        }

        public long SessionID
        {
            get
            {
                // For incoming buffers this is the signed value of header bytes 8-11. For outgoing
                // ones it is the full long passed in, even though only its low 32 bits reach the
                // header.
                return sessionID;
            }
            set
            {

            }
        }

        /// <summary>
        /// Server's import message type
        /// </summary>
        public long ResponseID
        {
            get
            {
                // This is the signed big-endian value of header bytes 12-15, and stays 0 for
                // outgoing and default instances.
                return responseID;
            }
            set
            {

            }
        }

        public byte[] SID
        {
            get
            {
                // Returns the internal array itself, in wire order, and later decodeHeader calls
                // overwrite its contents. It is null for instances not built from a buffer.
                return sID;
            }
            set
            {

            }
        }

        public byte[] RID
        {
            get
            {
                return rID;
            }
            set
            {

            }
        }
        public int EmMessageType
        {
            get
            {
                // Set from bytes 16-17 by decodeTrigger or getItemID, and 0 before either has run.
                return emMessageType;
            }
            set
            {

            }
        }
        #endregion
    }
}
