/*
 * Encrypts and decrypts strings, streams and files with RijndaelManaged, using 16-byte keys and
 * IVs that are never stored but rebuilt on every call from a name and a two-character code. The
 * four public Encrypt/Decrypt overloads tag the input as "String" or "Stream" and pass it to one
 * private encoder or decoder. That encoder or decoder first calls CALLAZA_m_SetSecurityG to turn
 * the mode into a key and IV. Mode "A" uses the name and code given to the constructor, so the
 * instance must be built with them before such calls. Decryption only succeeds with the same mode
 * and constructor values that were used to encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace CALLAZA.Uni.GlobalCrypting
{
    /// <summary>
    /// Holds only the two constructor values; every call builds its own cipher objects, so an
    /// instance carries no other state between calls.
    /// </summary>
    public class CALLAZA_GlobalCrypting
    {
        /// <summary>
        /// Used as the key source in mode "A"; only its Length reaches the key, so two names of
        /// equal length give the same key.
        /// </summary>
        string callaza_i_sAddOnName = "";
        /// <summary>
        /// Used in mode "A" and in every mode other than "G"; its first two characters drive the
        /// IV, so it needs at least two characters or key setup throws on the index access.
        /// </summary>
        string callaza_i_sAddOnCode = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="callaza_a_sAddOnName">アドオン名称</param>
        /// <param name="callaza_a_sAddOnCode">アドオン略称</param>
        public CALLAZA_GlobalCrypting(string callaza_a_sAddOnName, string callaza_a_sAddOnCode)
        {
            callaza_i_sAddOnName = callaza_a_sAddOnName;
            callaza_i_sAddOnCode = callaza_a_sAddOnCode;
        }

        /// <summary>
        /// 暗号化処理(String)
        /// </summary>
        /// <param name="callaza_a_sMode">鍵のモード(G:共通, A:アドオン名称＆アドオン略称)</param>
        /// <param name="callaza_a_sString">暗号化する文字列</param>
        /// <returns>暗号化文字列</returns>
        public string CALLAZA_m_EncryptDataG(string callaza_a_sMode, string callaza_a_sString)
        {
            return CALLAZA_m_EncDataG(callaza_a_sMode, callaza_a_sString, "String");
        }

        /// <summary>
        /// 暗号化処理(Stream)
        /// </summary>
        /// <param name="callaza_a_sMode">鍵のモード(G:共通, A:アドオン名称＆アドオン略称)</param>
        /// <param name="callaza_a_sStream">暗号化するストリーム</param>
        /// <returns>暗号化文字列</returns>
        public string CALLAZA_m_EncryptDataG(string callaza_a_sMode, Stream callaza_a_sStream)
        {
            // The stream is encrypted as raw bytes, but the result is still returned as Base64
            // text.
            return CALLAZA_m_EncDataG(callaza_a_sMode, callaza_a_sStream, "Stream");
        }

        /// <summary>
        /// 復号化処理(String)
        /// </summary>
        /// <param name="callaza_a_sMode">鍵のモード(G:共通, A:アドオン名称＆アドオン略称)</param>
        /// <param name="callaza_a_sString">復号化する文字列</param>
        /// <returns>復号化文字列</returns>
        public string CALLAZA_m_DecryptDataG(string callaza_a_sMode, string callaza_a_sString)
        {
            // Expects the Base64 text produced by the string encryptor with the same mode and
            // constructor values.
            return CALLAZA_m_DecDataG(callaza_a_sMode, callaza_a_sString, "String");
        }

        /// <summary>
        /// 復号化処理(Stream)
        /// </summary>
        /// <param name="callaza_a_sMode">鍵のモード(G:共通, A:アドオン名称＆アドオン略称)</param>
        /// <param name="callaza_a_sStream">復号化するストリーム</param>
        /// <returns>復号化文字列</returns>
        public string CALLAZA_m_DecryptDataG(string callaza_a_sMode, Stream callaza_a_sStream)
        {
            return CALLAZA_m_DecDataG(callaza_a_sMode, callaza_a_sStream, "Stream");
        }

        /// <summary>
        /// 暗号化および復号化処理(Rijndael)
        ///  (AES互換のRijndael実装)
        /// </summary>
        /// <param name="callaza_a_sInName">読み込みファイル名</param>
        /// <param name="callaza_a_sOutName">書き込みファイル名</param>
        /// <param name="callaza_a_sEncDec">暗号化:E or 復号化:D</param>
        /// <param name="callaza_a_byKey">鍵(16バイト)</param>
        /// <param name="callaza_a_byIV">初期化ベクトル(16バイト)</param>
        public void CALLAZA_m_EncDecDataRG(string callaza_a_sInName, string callaza_a_sOutName, string callaza_a_sEncDec, byte[] callaza_a_byKey, byte[] callaza_a_byIV)
        {
            //読み込みファイルストリーム
            FileStream callaza_l_fInS = new FileStream(callaza_a_sInName, FileMode.Open, FileAccess.Read);
            //書き込みファイルストリーム
            FileStream callaza_l_fOutS = new FileStream(callaza_a_sOutName, FileMode.OpenOrCreate, FileAccess.Write);
            // OpenOrCreate keeps an existing file's bytes; truncating to zero stops a shorter new
            // output from leaving stale tail bytes of an older, longer file.
            callaza_l_fOutS.SetLength(0);

            //Rijndael暗号クラスのインスタンス作成
            RijndaelManaged callaza_l_objRij = new RijndaelManaged();
            //処理ストリーム
            CryptoStream callaza_l_cryS = null;
            // Only the exact value "E" encrypts; any other value, including "e" or null, runs the
            // decryptor. In both directions the transform writes into the output file, so the
            // input is always read as plain bytes.
            if (callaza_a_sEncDec == "E")
            {
                //暗号化
                callaza_l_cryS = new CryptoStream(callaza_l_fOutS, callaza_l_objRij.CreateEncryptor(callaza_a_byKey, callaza_a_byIV), CryptoStreamMode.Write);
            }
            else
            {
                //復号化
                callaza_l_cryS = new CryptoStream(callaza_l_fOutS, callaza_l_objRij.CreateDecryptor(callaza_a_byKey, callaza_a_byIV), CryptoStreamMode.Write);
            }
            //入力ファイルを読み込む
            byte[] callaza_l_objBytes = new byte[1000];

            // The loop is bounded by the length captured here, and each pass advances by the count
            // actually read, e.g. a 2500-byte file is processed as 1000, 1000 and 500 bytes.
            long callaza_l_lFileSize = callaza_l_fInS.Length;
            //指定されたバイト数ずつ書き込む	
            long callaza_l_iSetPos = 0;
            while (callaza_l_iSetPos < callaza_l_lFileSize)
            {
                //読み込む
                int callaza_l_iReadCnt = callaza_l_fInS.Read(callaza_l_objBytes, 0, 1000);
                //書き込む
                callaza_l_cryS.Write(callaza_l_objBytes, 0, callaza_l_iReadCnt);
                //読み込んだバイト数を足して、次に読み込むときの開始位置を計算する
                callaza_l_iSetPos = callaza_l_iSetPos + callaza_l_iReadCnt;
            }

            //閉じる
            callaza_l_cryS.Close();
            // Closing the CryptoStream writes the final padded block (or strips the padding when
            // decrypting) and also closes the file stream under it, so the output is complete only
            // after this close.
            callaza_l_fOutS.Close();
            //ストリームを閉じる
            callaza_l_fInS.Close();
        }

        /// <summary>
        /// 鍵情報の取得
        /// </summary>
        /// <param name="callaza_a_sMode">モード(G=共通鍵)</param>
        public void CALLAZA_m_SetSecurityG(string callaza_a_sMode, out byte[] callaza_a_byKey, out byte[] callaza_a_byIV)
        {
            //IVと鍵の生成
            callaza_a_byKey = new byte[16];
            callaza_a_byIV = new byte[16];

            //鍵取得用変数
            string callaza_l_sName = "";
            string callaza_l_sCode = "";

            //アドオン鍵取得
            switch (callaza_a_sMode)
            {
                // "A" takes the name and code given to the constructor.
                case "A":
                    //登録値を利用
                    callaza_l_sName = callaza_i_sAddOnName;
                    callaza_l_sCode = callaza_i_sAddOnCode;
                    break;
                // "G" uses fixed built-in values, so every instance derives the same key and IV in
                // this mode.
                case "G":
                    //共通値を利用
                    callaza_l_sName = "CALLAZA_ADDON";
                    callaza_l_sCode = "DF";
                    break;
                // Any other mode string becomes the name itself, so its length picks the key, e.g.
                // mode "XYZ" gives length 3; the code still comes from the constructor.
                default:
                    //引数から取得
                    callaza_l_sName = callaza_a_sMode;
                    callaza_l_sCode = callaza_i_sAddOnCode;
                    break;
            }

            //長さ
            int callaza_l_iNumA = callaza_l_sName.Length;
            //DFXアドオン略称を数値化
            char[] callaza_l_aryStr = callaza_l_sCode.ToCharArray();
            // Only the first two characters of the code count; any later characters are ignored.
            int callaza_l_iStr1 = (int)callaza_l_aryStr[0];
            int callaza_l_iStr2 = (int)callaza_l_aryStr[1];
            byte callaza_l_iNumB;
            // A falling pair adds 65 to the gap, a rising pair adds 63 and equal characters add 33
            // to the character itself. For example, a code "AB" (65, 66) gives 66 - 65 + 63 = 64,
            // "BA" gives 1 + 65 = 66 and "AA" gives 65 + 33 = 98. The byte cast keeps only the low
            // 8 bits, so large character values wrap.
            if (callaza_l_iStr1 > callaza_l_iStr2)
            {
                callaza_l_iNumB = (byte)(callaza_l_iStr1 - callaza_l_iStr2 + 65); //A以上
            }
            else if (callaza_l_iStr1 < callaza_l_iStr2)
            {
                callaza_l_iNumB = (byte)(callaza_l_iStr2 - callaza_l_iStr1 + 63); //@＋
            }
            else
            {
                callaza_l_iNumB = (byte)(callaza_l_iStr1 + 33); //同一文字＋!
            }

            // Formatting the byte and parsing it back yields its numeric value as an int, always
            // in 0–255.
            int callaza_l_iKeyNum = int.Parse(callaza_l_iNumB.ToString());

            // The key depends only on the name's length and the IV only on the code seed; both are
            // 16-byte sequences built by the helpers below.
            callaza_a_byKey = CALLAZA_m_GetKeyG(callaza_l_iNumA);
            callaza_a_byIV = CALLAZA_m_GetIVG(callaza_l_iKeyNum);
        }

        #region Private

        /// <summary>
        /// 暗号化処理
        /// </summary>
        /// <param name="callaza_a_sMode">鍵のモード(G:共通, A:アドオン名称＆アドオン略称)</param>
        /// <param name="callaza_a_oInput">暗号化するオブジェクト</param>
        /// <param name="callaza_a_sInput">TypeName</param>
        /// <returns>暗号化文字列</returns>
        private string CALLAZA_m_EncDataG(string callaza_a_sMode, object callaza_a_oInput, string callaza_a_sInput)
        {
            //暗号化文字列格納用
            string callaza_l_sRtnStr = "";

            // Null or empty input skips encryption and returns an empty string instead of
            // throwing; for a Stream the test uses its ToString text, not its data length.
            if (callaza_a_oInput != null && callaza_a_oInput.ToString().Length != 0)
            {
                //入力日タイプ
                bool callaza_l_bInput = false;
                if (callaza_a_sInput == "String")
                {
                    callaza_l_bInput = true;
                }

                //平文文字列
                string callaza_l_sPlain;

                //ファイルストリーム
                Stream callaza_l_sInS;

                //IVと鍵の生成
                byte[] bt_Key = new byte[16];
                // These arrays are replaced through the out parameters of CALLAZA_m_SetSecurityG.
                byte[] bt_IV = new byte[16];

                //鍵取得
                CALLAZA_m_SetSecurityG(callaza_a_sMode, out bt_Key, out bt_IV);

                // Both catch blocks rethrow, so any cipher, encoding or stream failure reaches the
                // caller and no partial result is returned.
                try
                {
                    if (callaza_l_bInput)
                    {
                        //暗号化する文字列
                        callaza_l_sPlain = callaza_a_oInput.ToString();

                        //Rijndael暗号クラスのインスタンス作成
                        RijndaelManaged callaza_l_aesObj = new RijndaelManaged();
                        //暗号化バッファの（メモリ）ストリーム
                        MemoryStream callaza_l_memS = new MemoryStream();

                        //ストリーム変換
                        CryptoStream callaza_l_cryS = new CryptoStream(callaza_l_memS, callaza_l_aesObj.CreateEncryptor(bt_Key, bt_IV), CryptoStreamMode.Write);
                        //UTF8Encodingクラスの新しいインスタンスを初期化するストリームライター
                        StreamWriter callaza_l_sW = new StreamWriter(callaza_l_cryS);

                        //暗号化するダータ
                        callaza_l_sW.Write(callaza_l_sPlain);
                        // The writer has to be flushed so its buffered characters reach the
                        // CryptoStream before FlushFinalBlock adds the padding; without it the
                        // tail of the text would be lost from the ciphertext.
                        callaza_l_sW.Flush();

                        //クリア
                        callaza_l_cryS.FlushFinalBlock();
                        // GetBuffer returns the whole internal array, which can be longer than the
                        // data written, so the Base64 step below is limited to Length bytes.
                        callaza_l_memS.Flush();

                        //暗号化されたデータをBase64でエンコード
                        callaza_l_sRtnStr = Convert.ToBase64String(callaza_l_memS.GetBuffer(), 0, (int)callaza_l_memS.Length);

                        //後処理
                        callaza_l_sW.Close();
                        // Cleanup only; the result string has already been taken from the buffer.
                        callaza_l_memS.Close();
                        callaza_l_cryS.Close();
                    }
                    else
                    {
                        //暗号化するストリーム
                        callaza_l_sInS = (Stream)callaza_a_oInput;

                        //Rijndael暗号クラスのインスタンス作成
                        RijndaelManaged callaza_l_aesObj = new RijndaelManaged();
                        //暗号化バッファの（メモリ）ストリーム
                        MemoryStream callaza_l_memS = new MemoryStream();

                        //ストリーム変換
                        CryptoStream callaza_l_cryS = new CryptoStream(callaza_l_memS, callaza_l_aesObj.CreateEncryptor(bt_Key, bt_IV), CryptoStreamMode.Write);
                        //UTF8Encodingクラスの新しいインスタンスを初期化するストリームライター
                        StreamWriter callaza_l_sW = new StreamWriter(callaza_l_cryS);

                        //暗号化するダータ
                        callaza_l_sInS.CopyTo(callaza_l_cryS);
                        // The copy above reads the input stream from its current position to the
                        // end, so a stream that was already read partway is encrypted only from
                        // there on; no text encoding is applied.
                        callaza_l_sW.Flush();

                        //クリア
                        callaza_l_cryS.FlushFinalBlock();
                        callaza_l_memS.Flush();

                        //読込
                        callaza_l_sRtnStr = Convert.ToBase64String(callaza_l_memS.GetBuffer(), 0, (int)callaza_l_memS.Length);

                        //後処理
                        callaza_l_sW.Close();
                        callaza_l_memS.Close();
                        callaza_l_cryS.Close();
                    }
                }
                catch (CryptographicException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Base64 ciphertext, or an empty string for null or empty input.
            return callaza_l_sRtnStr;
        }

        /// <summary>
        /// 復号化処理
        /// </summary>
        /// <param name="callaza_a_sMode">共通モード(G)</param>
        /// <param name="callaza_a_oInput">復号化するオブジェクト</param>
        /// <param name="callaza_a_sInput">TypeName</param>
        /// <returns>復号化文字列</returns>
        private string CALLAZA_m_DecDataG(string callaza_a_sMode, object callaza_a_oInput, string callaza_a_sInput)
        {
            //復号化文字列格納用
            string callaza_l_sRtnStr = "";

            // Same null/empty rule as the encoder, so an empty string decrypts to an empty string.
            if (callaza_a_oInput != null && callaza_a_oInput.ToString().Length != 0)
            {
                //入力日タイプ
                bool callaza_l_bInput = false;
                if (callaza_a_sInput == "String")
                {
                    callaza_l_bInput = true;
                }

                //IVと鍵の生成
                byte[] bt_Key = new byte[16];
                byte[] bt_IV = new byte[16];

                //鍵取得
                CALLAZA_m_SetSecurityG(callaza_a_sMode, out bt_Key, out bt_IV);

                try
                {
                    // Invalid Base64 raises FormatException, and a wrong key or damaged data
                    // usually fails on the padding with CryptographicException; both are rethrown
                    // below.
                    if (callaza_l_bInput)
                    {
                        //Base64文字列をバイト配列に変換
                        byte[] callaza_l_rs = Convert.FromBase64String(callaza_a_oInput.ToString());

                        //Rijndael暗号クラスのインスタンス作成
                        RijndaelManaged callaza_l_aesObj = new RijndaelManaged();
                        MemoryStream callaza_l_memS = new MemoryStream(callaza_l_rs);

                        //暗号解読ストリームセッティング
                        CryptoStream callaza_l_cryS = new CryptoStream(callaza_l_memS, callaza_l_aesObj.CreateDecryptor(bt_Key, bt_IV), CryptoStreamMode.Read);
                        StreamReader callaza_l_sR = new StreamReader(callaza_l_cryS);

                        // ReadToEnd decodes the plaintext as UTF-8 unless a byte-order mark says
                        // otherwise, which matches the default encoding of the writer used when
                        // encrypting strings.
                        callaza_l_sRtnStr = callaza_l_sR.ReadToEnd();

                        //後処理
                        callaza_l_sR.Close();
                        callaza_l_memS.Close();
                        callaza_l_cryS.Close();
                    }
                    else
                    {
                        //復号化するストリーム
                        Stream callaza_l_rs = (Stream)callaza_a_oInput;

                        //Rijndael暗号クラスのインスタンス作成
                        RijndaelManaged callaza_l_aesObj = new RijndaelManaged();

                        //暗号解読ストリームセッティング
                        CryptoStream callaza_l_cryS = new CryptoStream(callaza_l_rs, callaza_l_aesObj.CreateDecryptor(bt_Key, bt_IV), CryptoStreamMode.Read);
                        // The Stream path reads raw ciphertext bytes, not Base64, so the Base64
                        // text returned by the encoder must be decoded before it is passed in as a
                        // stream.
                        StreamReader callaza_l_sR = new StreamReader(callaza_l_cryS);

                        callaza_l_sRtnStr = callaza_l_sR.ReadToEnd();

                        //後処理
                        callaza_l_sR.Close();
                        // Closing the CryptoStream also closes the caller's stream, so that stream
                        // cannot be reused afterwards.
                        callaza_l_cryS.Close();
                    }
                }
                catch (CryptographicException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return callaza_l_sRtnStr;
        }


        /// <summary>
        /// 鍵情報の取得
        /// </summary>
        /// <param name="callaza_a_iNum">鍵生成用の数値</param>
        /// <returns>byte型鍵情報</returns>
        private byte[] CALLAZA_m_GetKeyG(int callaza_a_iNum)
        {
            byte[] Keys = new byte[16];

            for (int i = 0; i < Keys.Length; i++)
            {
                // Each byte is the index times the seed, keeping only the low 8 bits. For example,
                // seed 20 gives 0, 20, 40 up to 240, then 4, 24, 44 once the products pass 255.
                // The first byte is always 0.
                Keys[i] = (byte)(i * callaza_a_iNum);
            }

            return Keys;
        }

        /// <summary>
        /// IV情報の取得
        /// </summary>
        /// <param name="callaza_a_iNum">IV生成用の数値</param>
        /// <returns>byte型IV情報</returns>
        private byte[] CALLAZA_m_GetIVG(int callaza_a_iNum)
        {
            byte[] Keys = new byte[16];

            for (int i = 0; i < Keys.Length; i++)
            {
                // Built exactly like the key, so equal seeds give an IV equal to the key.
                Keys[i] = (byte)(i * callaza_a_iNum);
            }

            return Keys;
        }

        //既存データ互換の為の実装（8.80.01.01）

        /// <summary>
        /// 復号化処理
        /// </summary>
        /// <param name="callaza_a_sString">復号化する文字列</param>
        /// <param name="callaza_a_sVer">バージョン</param>
        /// <returns>復号化された文字列</returns>
        public string CALLAZA_m_DecryptDataG(string callaza_a_sMode, string callaza_a_sString, string callaza_a_sVer)
        {
            string callaza_l_sRtnStr = callaza_a_sString;

            //旧バージョン復号化
            if (callaza_a_sVer == "8.80.01.01" )
            {
                // Only this exact version string uses the older key scheme.
                callaza_l_sRtnStr = CALLAZA_m_DecryptDataG_8800101(callaza_a_sString);
            }

            return callaza_l_sRtnStr;
        }

        /// <summary>
        /// 復号化処理
        /// </summary>
        /// <param name="callaza_a_sString">復号化する文字列</param>
        /// <returns>復号化された文字列</returns>
        private string CALLAZA_m_DecryptDataG_8800101(string callaza_a_sString)
        {
            //復号化文字列格納用
            string callaza_l_sRtnStr = "";

            // Only the empty string is skipped; null is not equal to string.Empty, so it goes on
            // to Base64 decoding, which throws, and the exception is rethrown.
            if (callaza_a_sString != string.Empty)
            {
                try
                {
                    //Rijndael暗号クラスのインスタンス作成
                    RijndaelManaged callaza_l_aesObj = new RijndaelManaged();

                    //IVと鍵の生成
                    byte[] callaza_l_keys = new byte[16];
                    byte[] callaza_l_vector = new byte[16];

                    //セキュリティ情報を取得する
                    CALLAZA_m_SetSecurityG_8800101(out callaza_l_keys, out callaza_l_vector);

                    //暗号解読ストリームセッティング
                    Stream callaza_l_rs = new MemoryStream(Convert.FromBase64String(callaza_a_sString));

                    // Uses the same default Rijndael settings as the current decoder, so the two
                    // schemes differ only in how the IV seed is derived.
                    CryptoStream callaza_l_crs = new CryptoStream(callaza_l_rs, callaza_l_aesObj.CreateDecryptor(callaza_l_keys, callaza_l_vector), CryptoStreamMode.Read);
                    StreamReader callaza_l_crSr = new StreamReader(callaza_l_crs);
                    callaza_l_sRtnStr = callaza_l_crSr.ReadToEnd();
                }
                catch (CryptographicException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return callaza_l_sRtnStr;
        }

        /// <summary>
        /// 鍵情報の取得
        /// </summary>
        private void CALLAZA_m_SetSecurityG_8800101(out byte[] callaza_a_sbyKey, out byte[] callaza_a_sbyIV)
        {
            //IVと鍵の生成
            callaza_a_sbyKey = new byte[16];
            callaza_a_sbyIV = new byte[16];

            //初期値(共通)
            string callaza_l_sKeyName = "CALLAZA_ADDON";
            string callaza_l_sKeyCode = "DF";

            //長さ
            int callaza_l_iNumA = callaza_l_sKeyName.Length;
            //DFXアドオン略称を数値化
            char[] callaza_l_aryStr = callaza_l_sKeyCode.ToCharArray();
            int callaza_l_iStr1 = (int)callaza_l_aryStr[0];
            int callaza_l_iStr2 = (int)callaza_l_aryStr[1];
            // The older scheme takes the plain absolute gap between the first two characters, with
            // no offset and no equal-character case; for example, "AB" and "BA" both give 1, and
            // "AD" gives 3.
            byte callaza_l_iNumB = (byte)Math.Abs(callaza_l_iStr1 - callaza_l_iStr2);

            int callaza_l_iKeyNum = int.Parse(callaza_l_iNumB.ToString());

            // The name and code are fixed here, so this scheme always yields the same key and IV,
            // whatever values the constructor received.
            callaza_a_sbyKey = CALLAZA_m_GetKeyG(callaza_l_iNumA);
            callaza_a_sbyIV = CALLAZA_m_GetIVG(callaza_l_iKeyNum);
        }

        #endregion Private

    }
}
