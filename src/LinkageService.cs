/*
 * Reads ID card data through the SCAPI reader calls and exchanges fixed-layout text messages with
 * a remote service through AMI_SESSION and AMI_REQUEST, packing each outcome into a result model.
 * The steps chain by their values: readIDCardOperator yields the applet id, pid and card serial
 * that send_9080 and verifyPinCode take; send_9080 yields xKey32; verifyPinCode yields the
 * envelope that send_9081 sends; and send_9081 yields the tKey and host that send_5000 and
 * send_5090 take. Every SCAPI and AMI call writes into the shared returnCode and status fields, so
 * one instance cannot serve two card sessions at the same time.
 */
using DOALinkageCenter;
using static DOALinkageCenter.AMI;
using DOALinkageCenter.Models;
using System;
using System.Collections.Generic;
using LinkageDesktop.Models;
using LinkageDesktop.Utilities;
using Microsoft.VisualBasic;

namespace LinkageDesktop
{
    public class LinkageService
    {
        /// <summary>
        /// Used through Str2Bin to fill an applet-id byte array and its length from the id strings,
        /// and through Bin2Str to turn xKey into the form GetMatchStatus takes.
        /// </summary>
        FunctionUtilities util;
        /// <summary>
        /// Only its readerName is written, through setReaderPeople.
        /// </summary>
        private UserInfoModel peopleInfo { get; set; } = new UserInfoModel();
        /// <summary>
        /// Collects the operator session's values as each step produces them: reader name, applet
        /// id and length, pid, card serial, xKey from 9080, and host and receive pointer from 9081.
        /// </summary>
        private UserInfoModel operatorInfo { get; set; } = new UserInfoModel();

        /// <summary>
        /// Out-values of the most recent SCAPI or AMI call. Methods reset them to -99 and 99 before
        /// a call, so a value left by an earlier call is not read as the new call's result.
        /// </summary>
        public int status = -99;
        public int returnCode = 99;
        /// <summary>
        /// listsReaders appends to this list and never clears it, so a second call adds the same
        /// readers again.
        /// </summary>
        public List<string> listReaders = new List<string>();


        /// <summary>
        /// Not const because AMI_SESSION takes it by ref; its length is passed alongside it.
        /// </summary>
        private string SID = "DOALinkage";
        /// <summary>
        /// Appended as the last field of each 9080 request.
        /// </summary>
        private const string officeCodeDepartment = "01061";

        /// <summary>
        /// ami_stt turns an AMI status into text; rc9080 and rc9081 hold the most recently parsed
        /// 9080 and 9081 replies.
        /// </summary>
        AMI_STATUS ami_stt;
        Recive9080 rc9080;
        Recive9081 rc9081;

        /// <summary>
        /// Each request buffer starts with its command code.
        /// </summary>
        private const string commandCode9080 = "9080";
        private const string commandCode9081 = "9081";

        public LinkageService()
        {
            util = new FunctionUtilities();
            ami_stt = new AMI_STATUS();
        }

        /// <summary>
        /// Asks SCAPI for the attached readers and parses the result into names. Each line of the
        /// native result starts with a two-digit length followed by the name, and only that many
        /// characters after the prefix are kept. If ListReader fails, the list is returned
        /// unchanged.
        /// </summary>
        public List<string> listsReaders()
        {
            // The native call writes into this space-filled string, so its length is the room the
            // list has.
            string readerList = new string(' ', 1000);
            returnCode = SCAPI.ListReader(ref readerList, ref status);
            if(returnCode == 0)
            {
                string[] text = { "\r\n" };
                // The trailing spaces left in the buffer form one last chunk. Its prefix does not
                // parse as a number, so the loop skips it.
                string[] rlist = readerList.Split(text, StringSplitOptions.RemoveEmptyEntries);

                foreach (var rl in rlist)
                {
                    // For the line "05Alpha", the prefix "05" gives 5, and Substring(2, 5) yields
                    // "Alpha". A line whose prefix is not numeric is skipped.
                    string txt = rl.Substring(0, 2);
                    int result;

                    if (Int32.TryParse(txt, out result))
                    {
                        listReaders.Add(rl.Substring(2, result));
                    }
                }
            }
            return listReaders;
        }

        public void setReaderOperator(string nameReader)
        {
            operatorInfo.readerName = nameReader;
        }

        public void setReaderPeople(string nameReader)
        {
            peopleInfo.readerName = nameReader;
        }

        /// <summary>
        /// Opens the named reader, selects the card applet and reads each personal field into a
        /// space-padded buffer, then returns them in a CardInfoViewModel. If the open fails, the
        /// result has status false and a Thai message. If the applet select fails, the result has
        /// status false and the select's status code. The status set to true after the open is not
        /// changed by a later ReadData failure, so a field whose read fails keeps its padding of
        /// spaces.
        /// </summary>
        public CardInfoViewModel readIDCard(string readerName)
        {
            CardInfoViewModel returnObj = new CardInfoViewModel();

            if (SCAPI.OpenReader(ref readerName, ref status) == 0)
            {
                returnObj.status = true;
                returnObj.statusCode = status;
                returnCode = 99;
                status = -99;

                string ATR = new string(' ', 1000);
                int ATRLen = 0;
                int vState = 100;
                int ActiveProtocol = -999;

                // The card status result is not checked. Both values are reset right after the
                // call.
                returnCode = SCAPI.GetCardStatus(ref ATR, ref ATRLen, vState, ref ActiveProtocol, ref status);

                returnCode = 99;
                status = -99;

                byte[] AIDBin = new byte[64];
                int AIDBinLength = 0;

                // Passing AIDBin[0] by ref gives the native side the address of the array's first
                // byte. AIDBinLength tells it how many of the 64 bytes Str2Bin filled.
                util.Str2Bin("A000000054480001", ref AIDBin, ref AIDBinLength);
                returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);
                operatorInfo.aIDBin = AIDBin;
                operatorInfo.aIDBinLength = AIDBinLength;

                if (returnCode != 0)
                {
                    returnObj.status = false;
                    returnObj.statusCode = status;
                    return returnObj;
                }

                // Every ReadData call takes a type, a member number, a byte count and a buffer
                // pre-sized to that count. The buffer must be at least vByteLen characters long,
                // because the native side writes into it.
                int vType = 0, vMemberNo = 4, vByteLen = 13;
                string vData = new string(' ', vByteLen);



                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref vData, ref status);


                vType = 0;
                vMemberNo = 4;
                vByteLen = 13;
                vData = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref vData, ref status);

                vType = 0;
                vMemberNo = 17;
                vByteLen = 100;
                string TName = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref TName, ref status);


                vType = 0;
                vMemberNo = 117;
                vByteLen = 100;
                string EName = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref EName, ref status);


                vType = 0;
                vMemberNo = 217;
                vByteLen = 8;
                string DBirth = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref DBirth, ref status);
                // A date is converted only when its read succeeded; otherwise the buffer stays as
                // spaces.
                if (returnCode == 0)
                    DBirth = CoreFunction.ConvertDateEN(DBirth);

                vType = 0;
                vMemberNo = 225;
                vByteLen = 1;
                string Gender = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref Gender, ref status);


                vType = 0;
                vMemberNo = 246;
                vByteLen = 100;
                string Issuer = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref Issuer, ref status);

                vType = 0;
                vMemberNo = 367;
                vByteLen = 8;
                string DExpire = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref DExpire, ref status);
                if (returnCode == 0)
                    DExpire = CoreFunction.ConvertDateEN(DExpire);

                vType = 0; vMemberNo = 359; vByteLen = 8;
                string DIssue = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref DIssue, ref status);
                Console.WriteLine("Issue Date: {0}", DIssue);
                if (returnCode == 0)
                    DIssue = CoreFunction.ConvertDateEN(DIssue);

                vType = 0; vMemberNo = 5497; vByteLen = 100;
                string Address = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref Address, ref status);
                Console.WriteLine("Address: {0}", Address);

                returnCode = 99;
                status = -99;
                // The photo gets the largest buffer, 5120 characters.
                vType = 0; vMemberNo = 377; vByteLen = 5120;
                string vPhoto = new string(' ', vByteLen);
                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref vPhoto, ref status);

                // The first two characters of the buffer are left out. The remaining 5118
                // characters are turned into bytes with the system's default encoding and then
                // Base64-encoded into Img.
                byte[] photo = System.Text.Encoding.Default.GetBytes(vPhoto.ToCharArray(), 2, vPhoto.Length - 2);

                // The name and address fields come back with '#' between their parts, so "A#B" is
                // returned as "A B". The other fields are returned as read, padding included.
                returnObj.CardNumber = vData;
                returnObj.FullName_TH = TName.Replace("#", " ");
                returnObj.FullName_EN = EName.Replace("#", " ");
                returnObj.BirthDay = DBirth;
                returnObj.Address = Address.Replace("#", " ");
                returnObj.Issue = DIssue;
                returnObj.Expire = DExpire;
                returnObj.Img = Convert.ToBase64String(photo);





            }
            else
            {
                returnObj.status = false;
                returnObj.statusCode = status;
                // Status 2002 from OpenReader selects one message; any other failing status
                // selects a general one.
                returnObj.description = (status == 2002) ? "ไม่พบบัตรประชาชนที่เครื่องอ่านบัตร กรุณาใส่บัตรประชาชนเพื่ออ่านข้อมูล" : "เครื่องอ่านบัตรไม่สามารถอ่านบัตรประชาชนได้";
            }

            return returnObj;
        }

        /// <summary>
        /// Runs the same open, status and applet-select steps as readIDCard, then reads only the
        /// pid and the card serial. It returns these with the applet id, which verifyPinCode later
        /// takes. If the applet select fails, it returns a model with none of these fields set. The
        /// result has no status flag.
        /// </summary>
        public IDCardOperatorModel readIDCardOperator(string readerName)
        {
            IDCardOperatorModel returnObj = new IDCardOperatorModel();

            if (SCAPI.OpenReader(ref readerName, ref status) == 0)
            {
                returnCode = 99;
                status = -99;

                string ATR = new string(' ', 1000);
                int ATRLen = 0;
                int vState = 100;
                int ActiveProtocol = -999;

                returnCode = SCAPI.GetCardStatus(ref ATR, ref ATRLen, vState, ref ActiveProtocol, ref status);

                returnCode = 99;
                status = -99;

                byte[] AIDBin = new byte[64];
                int AIDBinLength = 0;

                util.Str2Bin("A000000054480001", ref AIDBin, ref AIDBinLength);
                returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);
                operatorInfo.aIDBin = AIDBin;
                operatorInfo.aIDBinLength = AIDBinLength;

                // operatorInfo has already received the applet id at this point, even on this
                // failure path.
                if (returnCode != 0)
                {
                    return returnObj;
                }

                int vType = 0, vMemberNo = 4, vByteLen = 13;
                string vData = new string(' ', vByteLen);

                returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref vData, ref status);
                operatorInfo.idCardInfo.pid = vData;


                returnCode = 99;
                status = -99;
                returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                string card_serial = new string(' ', 16);
                string expr_date = new string(' ', 20);
                string iss_date = new string(' ', 20);
                string address = new string(' ', 20);
                string img = new string(' ', 20);
                // Of the five GetCardInfo buffers, only the 16-character card serial is kept.
                returnCode = SCAPI.GetCardInfo(ref card_serial, ref iss_date, ref expr_date, ref address, ref img, ref status);
                operatorInfo.idCardInfo.card_sn = card_serial;

                returnObj.aIDBin = AIDBin;
                returnObj.aIDBinLength = AIDBinLength;
                returnObj.card_sn = card_serial;
                returnObj.pid = vData;
            }

            return returnObj;

        }

        /// <summary>
        /// Sends request 9080, which is the command code, pid, card serial and office code joined
        /// with no separators. With a 13-character pid and a 16-character serial, the request is
        /// 4+13+16+5 = 38 characters long. Reply codes "00000" and "95005" both count as success
        /// and give xKey32.
        /// </summary>
        public Send9080Model send_9080(string pid, string card_sn)
        {
            Send9080Model returnObj = new Send9080Model();
            #region [9080]
            string sendBuf = string.Format("{0}{1}{2}{3}", commandCode9080, pid, card_sn, officeCodeDepartment);

            int recvLen = 0;
            int maxLen = 65536;
            int sendLen = sendBuf.Length;
            // The reply lands in a 65536-byte unmanaged block. It is freed after the try/catch, so
            // the block is released on the success, failure and exception paths.
            IntPtr recvPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxLen);
            returnCode = 99;
            status = -99;
            int connTimeOut = 1000;
            string host = "";
            int sidLen = SID.Length;

            try
            {
                // A session is set with SID before each request.
                AMI.AMI_SESSION(ref SID, ref sidLen);
                returnCode = AMI.AMI_REQUEST(ref host, ref sendBuf, ref sendLen, recvPointer, ref maxLen, ref recvLen, ref connTimeOut, ref status);

                if (returnCode == 0)
                {
                    // Only recvLen bytes are copied into a managed array, and Recive9080 parses
                    // that array.
                    byte[] structAMI = new byte[recvLen];
                    System.Runtime.InteropServices.Marshal.Copy(recvPointer, structAMI, 0, recvLen);
                    rc9080 = new Recive9080(ref structAMI);

                    returnObj.ReturnStatus5 = rc9080.ReturnStatus5;
                    // Any other reply code gets its text from GetMessageStatus5, and status stays
                    // false.
                    if (rc9080.ReturnStatus5 == "00000" || rc9080.ReturnStatus5 == "95005")
                    {
                        operatorInfo.xKey = rc9080.XKey32;
                        returnObj.xKey32 = rc9080.XKey32;
                        returnObj.receive9080 = structAMI;
                        returnObj.status = true;

                    }
                    else
                    {
                        returnObj.message = "ไม่สามารถเชื่อมต่อ AMI Server ได้";
                        returnObj.description = MessageReturn.GetMessageStatus5(rc9080.ReturnStatus5);
                    }

                }
                else
                {
                    returnObj.statusCode = status;
                    // A non-zero returnCode is a transport failure. The status text comes from
                    // ami_stt.
                    returnObj.message = ami_stt.GetStatus3Description(status);
                    returnObj.description = "ไม่สามารถเชื่อมต่อ Server กรมการปกครองได้";
                }

            }
            catch (Exception ex)
            {
                returnObj.message = ex.Message;
                returnObj.description = "ไม่สามารถเชื่อมต่อ Server กรมการปกครองได้";
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(recvPointer);
            #endregion
            return returnObj;
        }

        /// <summary>
        /// Selects a second applet on the card that is already open, checks its ADM info, verifies
        /// the PIN, and then asks for a match of xKey32. On a match score of 1, it wraps the
        /// matched data in a Base64 envelope. This method does not open a reader, so a reader must
        /// already be open from an earlier call. The result has status true only when every step
        /// succeeds. A PIN failure sets statusCode. Every other failure returns the model with no
        /// message.
        /// </summary>
        public VerifyPinCodeModel verifyPinCode(byte[] AIDBin, int AIDBinLength, string xKey32)
        {
            VerifyPinCodeModel returnObj = new VerifyPinCodeModel();
            string getMatch = string.Empty;
            // The AIDBin passed in is overwritten with the second applet id before the select.
            util.Str2Bin("A000000084060002", ref AIDBin, ref AIDBinLength);
            returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

            string EMER28_ADM_CARD_SERIAL = new string(' ', 5);
            int EMER28_ADM_CARD_SERIAL_LEN = 0;
            string EMER28_ADM_CARD_VERSION = new string(' ', 33);
            int EMER28_ADM_CARD_STATUS = 0;

            returnCode = 99;
            status = -99;
            returnCode = SCAPI.GetInfoADM(ref EMER28_ADM_CARD_SERIAL, ref EMER28_ADM_CARD_SERIAL_LEN, ref EMER28_ADM_CARD_STATUS, ref EMER28_ADM_CARD_VERSION, ref status);

            // The method goes on only when GetInfoADM succeeds and reports card status 1.
            if (returnCode == 0 && EMER28_ADM_CARD_STATUS == 1)
            {
                returnCode = 99;
                status = -99;
                int KeyNo = 0;
                int arrLen;

                returnCode = SCAPI.VerifyPIN(1, 0, ref KeyNo, ref status);
                if (returnCode == 0)
                {
                    int ReaderNo = 0;
                    int EnvelopeNo = 1;
                    int Dong_Len;
                    int matchScore;

                    // xKey32 is converted with Bin2Str, and arrLen is taken from the converted
                    // string, not from xKey32.
                    string DongArr = util.Bin2Str(ref xKey32, 32);

                    arrLen = DongArr.Length;
                    // Dong_Len starts at 64 as the capacity of DataArr and is passed on to
                    // EnvelopeGMSx after the match call.
                    string DataArr = new string(' ', 64);
                    Dong_Len = 64;

                    matchScore = 0;

                    returnCode = 99;
                    status = -99;
                    returnCode = SCAPI.GetMatchStatus(EnvelopeNo, ReaderNo, ref DongArr, arrLen, ref DataArr, ref Dong_Len, ref matchScore, ref status);

                    // A match score other than 1 leaves status false with no message.
                    if (returnCode == 0 && matchScore == 1)
                    {
                        getMatch = DataArr;
                        string base64 = new string(' ', 255);
                        int BaseLen = 255;

                        returnCode = 99;
                        status = -99;
                        // Envelope mode 1. The whole 255-character buffer is returned as
                        // envelopGMXs, padding included, which is why send_9081 trims it.
                        returnCode = SCAPI.EnvelopeGMSx(1, ref DataArr, Dong_Len, ref base64, ref BaseLen, ref status);
                        if (returnCode == 0)
                        {
                            returnObj.envelopGMXs = base64;
                            returnObj.getMatch = getMatch;
                            returnObj.status = true;
                        }
                    }
                } else
                {
                    returnObj.statusCode = status;
                    // Only statuses 1002 and 1001 get a message; any other PIN failure sets only
                    // statusCode.
                    if (status == 1002)
                    {
                        returnObj.message = "บัตรประชาชนของท่านถูกล๊อค เนื่องจากกรอกรหัสผิดเกิน 3 ครั้ง กรุณาขอรหัส PinCode ใหม่ ที่สำนักงานเขต หรืออำเภอ";
                    }
                    if (status == 1001)
                    {
                        returnObj.message = "หมายเลข PIN CODE ไม่ถูกต้อง";
                    }
                    
                }

            }

            return returnObj;

        }

        /// <summary>
        /// Sends request 9081 and returns tKey and host when the reply code is "00000" or "95005".
        /// After the command code, pid and cid, the trimmed xKey32 is added, then the envelope's
        /// length, a colon and the trimmed envelope. For pid "P", cid "C", xKey32 "K" and envelope
        /// "QUJD", the request is "9081PCK4:QUJD". This method has no try/catch, so an exception
        /// from the AMI calls reaches the caller.
        /// </summary>
        public Send9081Model send_9081(string pid, string cid, string xKey32, string envelopGMXs)
        {
            Send9081Model returnObj = new Send9081Model();
            #region [9081]

            string sendBuf = string.Empty;
            int sidLen = SID.Length;
            int connTimeOut = 1000;
            string host = "";

            // The length is counted after trimming, so the padding that verifyPinCode leaves on
            // the envelope does not count toward it.
            sendBuf = string.Format("{0}{1}{2}{3}{4}:{5}", commandCode9081, pid, cid, xKey32.Trim(), envelopGMXs.Trim().Length, envelopGMXs.Trim());
            int recvLen = 0;
            int maxLen = 65536;
            int sendLen = sendBuf.Length;
            IntPtr recvPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxLen);
            // The receive block is stored on operatorInfo and in the result, and this method does
            // not free it.
            operatorInfo.receivePointer = recvPointer;
            returnCode = 99;
            status = -99;

            AMI.AMI_SESSION(ref SID, ref sidLen);
            returnCode = AMI.AMI_REQUEST(ref host, ref sendBuf, ref sendLen, recvPointer, ref maxLen, ref recvLen, ref connTimeOut, ref status);

            // host goes in empty by ref. The value it holds after the call is saved and returned,
            // and send_5000 later takes it through Send5000Param.
            operatorInfo.host = host;

            if (returnCode == 0)
            {
                byte[] structAMI = new byte[recvLen];
                System.Runtime.InteropServices.Marshal.Copy(recvPointer, structAMI, 0, recvLen);
                rc9081 = new Recive9081(ref structAMI);
                returnObj.ReturnStatus5 = rc9081.ReturnStatus5;

                if (rc9081.ReturnStatus5 == "00000" || rc9081.ReturnStatus5 == "95005")
                {
                    returnObj.tKey = rc9081.TKey32;
                    returnObj.host = host;
                    returnObj.receivePointer = recvPointer;
                    returnObj.status = true;
                }
                else
                {
                    returnObj.message = "ไม่สามารถเชื่อมต่อ AMI Server ได้";
                    returnObj.description = MessageReturn.GetMessageStatus5(rc9081.ReturnStatus5);

                }

            }
            else
            {

                returnObj.statusCode = status;
                returnObj.message = ami_stt.GetStatus3Description(status);
                returnObj.description = "ไม่สามารถเชื่อมต่อ Server กรมการปกครองได้";

            }
            #endregion
            return returnObj;
        }

        /// <summary>
        /// Sends request 5000 to the host given in param. The request is "5000", the tKey, the
        /// office, version and service codes, and the person's ID card number, joined with no
        /// separators. The timeout value is 30 here, not 1000 as in the other requests. The result
        /// has status true whenever the transport call succeeds; the server's own reply code is
        /// returned in message, and the reply's JSON in data.
        /// </summary>
        public LinkageDataModel send_5000(Send5000Param param)
        {
            LinkageDataModel returnObj = new LinkageDataModel();
            returnCode = 99;
            status = -99;

            string idCardNoPeople = param.idCardNoPeople;
            int sidLen = SID.Length;
            string hostName = param.host;
            string tKey = param.tKey;

            int receiveLen = 0;
            int maxLen = 65536;
            string sendBuf = string.Format("{0}{1}{2}{3}{4}{5}", "5000", tKey, param.officeCode5, param.versionCode2, param.serviceCode3, idCardNoPeople);
            int sendLen = sendBuf.Length;
            int timeOut = 30;
            IntPtr recvPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxLen);

            AMI.AMI_SESSION(ref SID, ref sidLen);
            returnCode = AMI.AMI_REQUEST(ref hostName, ref sendBuf, ref sendLen, recvPointer, ref maxLen, ref receiveLen, ref timeOut, ref status);
            byte[] structAMI = new byte[receiveLen];
            System.Runtime.InteropServices.Marshal.Copy(recvPointer, structAMI, 0, receiveLen);
            // The unmanaged block is freed before the return code is checked, so both paths
            // release it.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(recvPointer);
            if (returnCode != 0)
            {
                // On a transport failure, the model is returned with status false and no message.
                return returnObj;
            }
            Recive5000 rc5000 = new Recive5000(ref structAMI);

            returnObj.status = true;
            returnObj.message = rc5000.ReturnStatus5;
            returnObj.data = rc5000.DataJSON;

            return returnObj;
        }

        /// <summary>
        /// Sends request 5090. It opens the reader and reads the pid and card serial, then selects
        /// the second applet and checks its ADM status. It asks GetRMAC for data derived from xKey,
        /// wraps that data in a mode-0 envelope, and sends the envelope with tKey. The result has
        /// status true only when the reply code is exactly "00000".
        /// </summary>
        public Send5090Model send_5090(string readerName, string xKey, string tKey)
        {
            Send5090Model returnObj = new Send5090Model();
            try
            {
                returnCode = 99;
                status = -99;

                returnCode = SCAPI.OpenReader(ref readerName, ref status);

                if (returnCode == 0)
                {
                    returnCode = 99;
                    status = -99;
                    #region [การเชื่อมต่อบัตร]
                    string ATR = new string(' ', 1000);
                    int ATRLen = 0; int vState = 100; int ActiveProtocol = -999;

                    returnCode = SCAPI.GetCardStatus(ref ATR, ref ATRLen, vState, ref ActiveProtocol, ref status);

                    returnCode = 99;
                    status = -99;

                    byte[] AIDBin = new byte[64];
                    int AIDBinLength = 0;

                    util.Str2Bin("A000000054480001", ref AIDBin, ref AIDBinLength);
                    returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                    if (returnCode != 0)
                    {
                        return returnObj;
                    }

                    int vType = 0, vMemberNo = 4, vByteLen = 13;
                    string vData = new string(' ', vByteLen);

                    returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref vData, ref status);

                    returnCode = 99;
                    status = -99;
                    returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                    string card_serial = new string(' ', 16);
                    string expr_date = new string(' ', 20);
                    string iss_date = new string(' ', 20);
                    string address = new string(' ', 20);
                    string img = new string(' ', 20);
                    returnCode = SCAPI.GetCardInfo(ref card_serial, ref iss_date, ref expr_date, ref address, ref img, ref status);

                    util.Str2Bin("A000000084060002", ref AIDBin, ref AIDBinLength);
                    returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                    string EMER28_ADM_CARD_SERIAL = new string(' ', 5);
                    int EMER28_ADM_CARD_SERIAL_LEN = 0;
                    string EMER28_ADM_CARD_VERSION = new string(' ', 33);
                    int EMER28_ADM_CARD_STATUS = 0;

                    returnCode = 99;
                    status = -99;
                    returnCode = SCAPI.GetInfoADM(ref EMER28_ADM_CARD_SERIAL, ref EMER28_ADM_CARD_SERIAL_LEN, ref EMER28_ADM_CARD_STATUS, ref EMER28_ADM_CARD_VERSION, ref status);

                    // A card status of zero or less ends the method with status false and no
                    // message.
                    if (EMER28_ADM_CARD_STATUS <= 0)
                    {
                        return returnObj;
                    }

                    #endregion

                    #region [ รับค่า RMAC และเข้ารหัส GMSx]

                    // xKey is turned into uppercase hex with no dashes. For example, "AB" gives
                    // the bytes 0x41 0x42 and the string "4142", so arrLen is twice the byte
                    // count.
                    string hexDong = System.BitConverter.ToString(System.Text.Encoding.Default.GetBytes(xKey)).Replace("-", "");
                    int arrLen = hexDong.Length;

                    // A 5000-space buffer, with dataLen as its capacity, is handed to GetRMAC and
                    // then to EnvelopeGMSx.
                    string DataArr = Strings.Space(5000);
                    int dataLen = DataArr.Length;

                    returnCode = 99;
                    status = -99;
                    returnCode = SCAPI.GetRMAC(ref hexDong, arrLen, ref DataArr, ref dataLen, ref status);



                    #endregion
                    if (returnCode <= 0)
                    {

                        #region [ห่อซองสันติภาพ]
                        // base64Len starts as the capacity of the 255-character buffer. The
                        // request later uses it to cut the padding off the envelope.
                        int base64Len = 255;
                        string Base64 = Strings.Space(255);
                        returnCode = 99;
                        status = -99;
                        returnCode = SCAPI.EnvelopeGMSx(0, ref DataArr, dataLen, ref Base64, ref base64Len, ref status);

                        returnCode = 99;
                        status = -99;
                        int recvLen5090 = 0;
                        int maxLen = 65536;
                        // For tKey "T", pid "P", serial "S" and envelope "QUJD" of length 4, the
                        // request is "5090TPS24:QUJD". The "2" goes where send_5090_pincode sends
                        // "1".
                        string sendBuf = string.Format("{0}{1}{2}{3}{4}{5}:{6}", "5090", tKey,
                            vData.Trim(),
                            card_serial.Trim(),
                            "2",
                            base64Len,
                            Base64.Substring(0, base64Len));

                        int sendLen = sendBuf.Length;
                        int timeOut = 1000;

                        IntPtr recvPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxLen);

                        returnCode = 99;
                        status = -99;
                        int sidLen = SID.Length;
                        AMI.AMI_SESSION(ref SID, ref sidLen);
                        string host = "";
                        returnCode = AMI.AMI_REQUEST(ref host, ref sendBuf, ref sendLen, recvPointer, ref maxLen, ref recvLen5090, ref timeOut, ref status);

                        if (returnCode <= 0)
                        {
                            byte[] structAMI = new byte[recvLen5090 + 1];
                            System.Runtime.InteropServices.Marshal.Copy(recvPointer, structAMI, 0, recvLen5090);
                            Recive5090 rc5090 = new Recive5090(ref structAMI);

                            // Unlike 9080 and 9081, only "00000" counts as success here.
                            returnObj.status = rc5090.ReturnStatus5 == "00000";
                            returnObj.message = returnObj.status ? "5090 Authorize Success" : MessageReturn.GetMessageStatus5(rc5090.ReturnStatus5);
                        }
                        // The block is freed whether or not the reply was parsed.
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(recvPointer);

                        #endregion

                    }

                }
            }
            catch (Exception e)
            {
                // Any exception, from the card steps or the request, is reported only through
                // message, and status stays false.
                returnObj.message = e.Message;
            }

            return returnObj;
        }

        #region [Request Code by pincode not envelopeing and verify biometric]
        /// <summary>
        /// Runs the same card steps as send_5090, but instead of GetRMAC it verifies the PIN and
        /// checks the xKey match the way verifyPinCode does. It then wraps the matched data in a
        /// mode-1 envelope and sends it as request 5090 with flag "1". The result has status true
        /// only when the reply code is "00000".
        /// </summary>
        public Send5090Model send_5090_pincode(string readerName, string xKey, string tKey)
        {
            Send5090Model returnObj = new Send5090Model();
            try
            {
                returnCode = 99;
                status = -99;
                returnCode = SCAPI.OpenReader(ref readerName, ref status);
                if (returnCode == 0)
                {
                    returnCode = 99;
                    status = -99;
                    #region [การเชื่อมต่อบัตร]
                    string ATR = new string(' ', 1000);
                    int ATRLen = 0; int vState = 100; int ActiveProtocol = -999;

                    returnCode = SCAPI.GetCardStatus(ref ATR, ref ATRLen, vState, ref ActiveProtocol, ref status);

                    returnCode = 99;
                    status = -99;

                    byte[] AIDBin = new byte[64];
                    int AIDBinLength = 0;

                    util.Str2Bin("A000000054480001", ref AIDBin, ref AIDBinLength);
                    returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                    if (returnCode != 0)
                    {
                        return returnObj;
                    }

                    int vType = 0, vMemberNo = 4, vByteLen = 13;
                    string vData = new string(' ', vByteLen);

                    returnCode = SCAPI.ReadData(vType, vMemberNo, vByteLen, ref vData, ref status);

                    returnCode = 99;
                    status = -99;
                    returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                    string card_serial = new string(' ', 16);
                    string expr_date = new string(' ', 20);
                    string iss_date = new string(' ', 20);
                    string address = new string(' ', 20);
                    string img = new string(' ', 20);
                    returnCode = SCAPI.GetCardInfo(ref card_serial, ref iss_date, ref expr_date, ref address, ref img, ref status);

                    util.Str2Bin("A000000084060002", ref AIDBin, ref AIDBinLength);
                    returnCode = SCAPI.SelectApplet(ref AIDBin[0], AIDBinLength, ref status);

                    string EMER28_ADM_CARD_SERIAL = new string(' ', 5);
                    int EMER28_ADM_CARD_SERIAL_LEN = 0;
                    string EMER28_ADM_CARD_VERSION = new string(' ', 33);
                    int EMER28_ADM_CARD_STATUS = 0;

                    returnCode = 99;
                    status = -99;
                    returnCode = SCAPI.GetInfoADM(ref EMER28_ADM_CARD_SERIAL, ref EMER28_ADM_CARD_SERIAL_LEN, ref EMER28_ADM_CARD_STATUS, ref EMER28_ADM_CARD_VERSION, ref status);

                    if (EMER28_ADM_CARD_STATUS <= 0)
                    {
                        return returnObj;
                    }

                    #endregion
                    int KeyNo = 0;
                    // No PIN message is set here, unlike verifyPinCode.
                    returnCode = SCAPI.VerifyPIN(1, 0, ref KeyNo, ref status);
                    if (returnCode <= 0)
                    {
                        int ReaderNo = 0;
                        int EnvelopeNo = 1;
                        int Dong_Len;
                        int matchScore;

                        string DongArr = util.Bin2Str(ref xKey, 32);

                        int arrLen = DongArr.Length;
                        string DataArr = new string(' ', 64);
                        Dong_Len = 64;

                        matchScore = 0;

                        returnCode = 99;
                        status = -99;
                        returnCode = SCAPI.GetMatchStatus(EnvelopeNo, ReaderNo, ref DongArr, arrLen, ref DataArr, ref Dong_Len, ref matchScore, ref status);

                        // A failed match call, or any match score other than 1, returns the model
                        // with status false and no message.
                        if (returnCode != 0 || matchScore != 1)
                        {
                            return returnObj;
                        }

                        string Base64 = new string(' ', 255);
                        int BaseLen = 255;

                        returnCode = 99;
                        status = -99;
                        returnCode = SCAPI.EnvelopeGMSx(1, ref DataArr, Dong_Len, ref Base64, ref BaseLen, ref status);
                        if (returnCode == 0)
                        {
                            int recvLen5090 = 0;
                            int maxLen = 65536;
                            // The envelope is cut to BaseLen characters, so only the length that
                            // EnvelopeGMSx reported is sent after the colon.
                            string sendBuf = string.Format("{0}{1}{2}{3}{4}{5}:{6}", "5090", tKey,
                                vData.Trim(),
                                card_serial.Trim(),
                                "1",
                                BaseLen,
                                Base64.Substring(0, BaseLen));

                            int sendLen = sendBuf.Length;
                            int timeOut = 1000;

                            IntPtr recvPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(maxLen);

                            returnCode = 99;
                            status = -99;
                            int sidLen = SID.Length;
                            AMI.AMI_SESSION(ref SID, ref sidLen);
                            string host = "";
                            returnCode = AMI.AMI_REQUEST(ref host, ref sendBuf, ref sendLen, recvPointer, ref maxLen, ref recvLen5090, ref timeOut, ref status);

                            if (returnCode <= 0)
                            {
                                byte[] structAMI = new byte[recvLen5090 + 1];
                                System.Runtime.InteropServices.Marshal.Copy(recvPointer, structAMI, 0, recvLen5090);
                                Recive5090 rc5090 = new Recive5090(ref structAMI);

                                returnObj.status = rc5090.ReturnStatus5 == "00000";
                                // The success message differs from send_5090's, so callers can
                                // tell the two paths apart.
                                returnObj.message = returnObj.status ? "5090 Authorize Emergency By PinCode Success" : MessageReturn.GetMessageStatus5(rc5090.ReturnStatus5);
                            }
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(recvPointer);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // The exception text becomes the message, and status stays false.
                returnObj.message = e.Message;
            }

            return returnObj;
        }
        #endregion




    }
}
