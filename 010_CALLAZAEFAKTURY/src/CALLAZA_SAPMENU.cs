/*
 * Builds the add-on's menu items in the SAP Business One client from an XML menu description,
 * removes them again, and handles clicks on them. CALLAZA_m_SetMenuInfoGroups must run before any
 * create or delete step; until then the three group lists are empty and no record matches any
 * group. CALLAZA_m_LoadCallazaMenu reads the file for the message language into callaza_i_htMenus,
 * a table from a root key to a flat list of ten-slot records. The create, extended, existence and
 * delete methods all walk that shared table, so unloading clears it only after deleting. Each
 * click first passes the add-on state check and the demo check. It then opens a form or runs one
 * Efaktura call on the document in the form CALLAZA_p_SAPFormUID, and the library's messages go to
 * the status bar.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;

using CALLAZA.Base;
using CALLAZA.Base.AddOn;
using CALLAZA.Base.Menu;

using SAPbouiCOM;

using CALLAZA.EFAKTURY.Lib.Api;
using DFeMapper = CALLAZA.EFAKTURY.Mapper;
using DFeUi = CALLAZA.EFAKTURY.Ui;

namespace CALLAZA.EFAKTURY {
    public partial class CALLAZA_SAPMENU : CALLAZA_Menu {

        /// <summary>
        /// Hands the add-on and the menu name to the base class and also keeps the add-on in
        /// callaza_i_clsAddOn. CALLAZA_p_AddOn, CALLAZA_p_Bussiness and the message-key lookups
        /// read that field. The form name set first in the body is used for two things: as the form
        /// part of every localized message key built in this class, and as the prefix of every
        /// error text the action methods show.
        /// </summary>
        public CALLAZA_SAPMENU( CALLAZA_AddOn callaza_a_clsAddOn , string callaza_a_sMenuName ) : base( callaza_a_clsAddOn , callaza_a_sMenuName ) {
            // All collections start empty. The info groups are filled only by
            // CALLAZA_m_SetMenuInfoGroups and the description only by CALLAZA_m_LoadCallazaMenu.
            callaza_i_sFormName = "CALLAZA_SAPMENU";
            // Starts empty. CALLAZA_m_EnabledMenuItem and the service case of the menu handler
            // overwrite it just before they show a message box, so between calls it holds the last
            // localized error text.
            callaza_i_sErrMsg = String.Empty;
            // Placeholder until the first load. Each CALLAZA_m_LoadCallazaMenu call replaces it
            // with a new table and CALLAZA_m_UnLoadCallazaMenu empties it. The extended load and
            // unload use whatever it holds at the moment they run.
            callaza_i_htMenus = new Hashtable( );
            // Group for the normal create pass, used while the add-on is active. It matches no
            // record until CALLAZA_m_SetMenuInfoGroups has filled it.
            callaza_i_alInfoNormal = new ArrayList( );
            // One list serves two methods. CALLAZA_m_CreateMenusExtended uses it to decide which
            // items to add, and CALLAZA_m_DeleteMenusExtended uses it to decide which items to
            // remove. Both sides therefore act on the same records as long as this list is not
            // changed between the two calls.
            callaza_i_alInfoExtended = new ArrayList( );
            // Group for the pass that runs while the add-on is inactive.
            // CALLAZA_m_CreateMenusExtended also uses it, to skip these records without even
            // looking them up.
            callaza_i_alInfoUpgrade = new ArrayList( );
            callaza_i_sKodCiselnika = "";
            callaza_i_sRptName = "";
            callaza_i_sRptLocation = "";
            callaza_i_htRptParams = new Hashtable( );
            // The copy kept here is read through CALLAZA_p_AddOn and directly in
            // CALLAZA_m_EnabledMenuItem, which takes its CALLAZA_p_AddOnCode when building the
            // message key.
            callaza_i_clsAddOn = callaza_a_clsAddOn;
        }

        /// <summary>
        /// The action methods reach everything they need from the client through this property: the
        /// SBO application, the company, the UID of the current document form, and the
        /// CALLAZA_p_PostarPreOdoslanie value.
        /// </summary>
        public CALLAZA_AddOn CALLAZA_p_AddOn { get { return callaza_i_clsAddOn; } }
        /// <summary>
        /// Read through the add-on on every access, not cached. It is passed to
        /// CALLAZA_DEMO.CALLAZA_m_CheckDemo on each click and supplies the cancel caption for two
        /// of the error boxes.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness { get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; } }
        /// <summary>
        /// Holds the extended-menu state. CALLAZA_m_CreateMenusExtended sets it to true when it
        /// reaches an extended-group record, CALLAZA_m_DeleteMenusExtended sets it back to false,
        /// and CALLAZA_m_LoadCallazaExtendedMenu runs only while it is false. Because the setter is
        /// public, code outside this class can also change that state.
        /// </summary>
        public bool CALLAZA_p_MenuUserExtended { set { callaza_i_bMenuUserExtended = value; } get { return callaza_i_bMenuUserExtended; } }
        /// <summary>
        /// Read-only view of callaza_i_sKodCiselnika, which the constructor sets to an empty
        /// string.
        /// </summary>
        public string CALLAZA_p_KodCiselnika { get { return callaza_i_sKodCiselnika; } }

        #region SET MENU INFO GROUPS M:EFAKTURY

        /// <summary>
        /// Splits the enum values into three fixed groups: two values for the normal pass, two for
        /// the extended pass, and one for the upgrade pass. Each call appends again, so a second
        /// call leaves duplicate entries. ArrayList.Contains still gives the same answers with
        /// duplicates, so record matching does not change.
        /// </summary>
        public override void CALLAZA_m_SetMenuInfoGroups( ) {
            try {
                callaza_i_alInfoNormal.Add( CALLAZA_e_MenuInfo.Normal );
                callaza_i_alInfoNormal.Add( CALLAZA_e_MenuInfo.Licence );

                callaza_i_alInfoExtended.Add( CALLAZA_e_MenuInfo.Extended );
                callaza_i_alInfoExtended.Add( CALLAZA_e_MenuInfo.LicenceExtended );

                callaza_i_alInfoUpgrade.Add( CALLAZA_e_MenuInfo.Upgrade );
            } catch ( Exception callaza_a_x ) {
                // Rethrows to the caller. The same catch-and-rethrow pattern is used throughout
                // this class, so failures surface in whichever load or unload method started the
                // work.
                throw callaza_a_x;
            }
            return;
        }

        #endregion

        #region LOAD CALLAZA MENU M:EFAKTURY

        /// <summary>
        /// Runs the whole load inside one frozen menu update. It fetches the module menu, rereads
        /// the description for the current message language, and creates items only when
        /// CALLAZA_m_ExistMenus reports none. The description is replaced even when creation is
        /// skipped, so later delete and extended calls use the file as it is now.
        /// </summary>
        public override void CALLAZA_m_LoadCallazaMenu( ) {
            try {
                // Freeze menu
                CALLAZA_m_FreezeMenu( true );

                // Get Modules Menu
                callaza_i_sboModuleMenuItem = CALLAZA_m_GetModuleMenu( );

                // Get Menus from file
                this.callaza_i_htMenus = this.CALLAZA_m_GetMenusDescription( base.CALLAZA_p_MenuFileName, base.CALLAZA_p_MenuSchema, CALLAZA_Lang.CALLAZA_p_MessagesLng );

                // Kontrola, ci existuju menu
                if ( !CALLAZA_m_ExistMenus( ) ) {
                    // Creation is all or nothing across entries. If the items of even one entry
                    // are already in the client, no entry is created, so a repeated load does not
                    // try to add the same UIDs a second time.
                    CALLAZA_m_CreateMenus( );
                }
            } catch ( Exception callaza_a_x ) {
                // Before this rethrow leaves the method, the finally block still calls
                // CALLAZA_m_FreezeMenu(false). The freeze is therefore undone on both success and
                // failure.
                throw callaza_a_x;
            } finally {
                // Unfreeze menu
                CALLAZA_m_FreezeMenu( false );
            }
            return;
        }

        #endregion

        #region UNLOAD CALLAZA MENU M:EFAKTURY

        /// <summary>
        /// Deletes the items of the description read by the last load, then empties
        /// callaza_i_htMenus. The clear has to come after the delete, because CALLAZA_m_DeleteMenus
        /// walks the table. After the clear, CALLAZA_m_ExistMenus and the extended methods have no
        /// entries to work on until the next load.
        /// </summary>
        public override void CALLAZA_m_UnLoadCallazaMenu( ) {
            try {
                // Freeze Menu
                CALLAZA_m_FreezeMenu( true );

                // Get Modules Menu
                callaza_i_sboModuleMenuItem = CALLAZA_m_GetModuleMenu( );

                // Delete all AddOn Menus
                CALLAZA_m_DeleteMenus( );

                // Clear Menu Hash
                callaza_i_htMenus.Clear( );
            } catch ( Exception callaza_a_x ) {
                // If deletion throws, the Clear above is not reached and the table keeps its
                // entries, so a later unload can try again with the same description.
                throw callaza_a_x;
            } finally {
                // Unfreeze menu
                CALLAZA_m_FreezeMenu( false );
            }
            return;
        }

        #endregion

        #region LOAD CALLAZA EXTENDED MENU M:EFAKTURY

        /// <summary>
        /// Adds the extended items without rereading the menu file; it relies on the table filled
        /// by an earlier CALLAZA_m_LoadCallazaMenu. The module menu is fetched again because the
        /// create code uses callaza_i_sboModuleMenuItem as the parent of level-1 items.
        /// </summary>
        public override void CALLAZA_m_LoadCallazaExtendedMenu( ) {
            try {
                // Freeze menu
                CALLAZA_m_FreezeMenu( true );

                // Get Modules Menu
                callaza_i_sboModuleMenuItem = CALLAZA_m_GetModuleMenu( );

                // Kontrola, ci existuju menu
                if ( CALLAZA_m_ExistMenus( ) && !CALLAZA_m_ExistMenusExtended( ) ) {
                    // Both conditions must hold: at least one entry is already present in the
                    // client, and the extended flag is still false. Example: after
                    // CALLAZA_m_UnLoadCallazaMenu the table is empty, so CALLAZA_m_ExistMenus
                    // returns false and nothing is added.
                    CALLAZA_m_CreateMenusExtended( );
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            } finally {
                // Unfreeze menu
                CALLAZA_m_FreezeMenu( false );
            }
            return;
        }

        #endregion

        #region UNLOAD CALLAZA EXTENDED MENU M:EFAKTURY

        /// <summary>
        /// Removes only the extended-group items and leaves callaza_i_htMenus filled.
        /// CALLAZA_m_LoadCallazaExtendedMenu can then add them again later without a full reload.
        /// </summary>
        public override void CALLAZA_m_UnLoadCallazaExtendedMenu( ) {
            try {
                // Freeze Menu
                CALLAZA_m_FreezeMenu( true );

                // Get Modules Menu
                callaza_i_sboModuleMenuItem = CALLAZA_m_GetModuleMenu( );

                // Delete all AddOn Menus
                CALLAZA_m_DeleteMenusExtended( );
            } catch ( Exception callaza_a_x ) {
                // If the delete throws, CALLAZA_m_DeleteMenusExtended never reaches its flag
                // reset. The flag stays true, so the next extended load is skipped until a delete
                // completes.
                throw callaza_a_x;
            } finally {
                // Unfreeze menu
                CALLAZA_m_FreezeMenu( false );
            }
            return;
        }

        #endregion


        // PRIVATE SECTION -------------------------------------------------------------------------------------------------

        #region GET MENUS DESCRIPTION M:EFAKTURY

        private Hashtable CALLAZA_m_GetMenusDescription( string callaza_a_sXmlFilePath , string callaza_a_sXmlSchemaPath , string callaza_a_sLng ) {
            // Reads the menu file for one language. Returns a Hashtable keyed by each level-1
            // subtree's key (see CALLAZA_m_GetMenuDescription), with that subtree's flat record
            // list as the value. A file without a level1 table, or without rows for the language,
            // shows a message box and returns an empty table, so nothing is created afterwards.
            Hashtable callaza_l_htMenus = new Hashtable( );
            string sTableLevel1 = "level1";
            // Declared outside the try so the finally block can dispose it even when reading the
            // file fails.
            DataSet callaza_l_dsData = null;
            // Replaced with a new list for every root row below. Each table value is therefore a
            // separate list, and no two entries share records.
            ArrayList callaza_l_alParameters = new ArrayList( );

            try {
                callaza_l_dsData = new DataSet( );
                try {
                    // When CALLAZA_p_Sec is set, the file passes through CALLAZA_m_DecryptDataG
                    // and the result is parsed from memory. Otherwise the file is parsed directly.
                    // The schema file is read the same way in both branches.
                    if ( base.CALLAZA_p_AddOn.CALLAZA_p_Sec ) {
                        // Opened for reading only. The stream goes to the decryption call and is
                        // closed as soon as that call returns, so the file is no longer held while
                        // the XML is parsed.
                        FileStream callaza_l_xFile = new FileStream( callaza_a_sXmlFilePath , FileMode.Open , FileAccess.Read );
                        // The call returns the whole decrypted document as one string, which is
                        // then parsed from memory through a StringReader instead of from disk.
                        string callaza_l_sXmlDecrypt = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG( "A" , callaza_l_xFile );
                        callaza_l_xFile.Close( );
                        // In both branches the schema is read before the data, so the tables,
                        // columns and relations exist when ReadXml runs.
                        // CALLAZA_m_GetMenuDescription asks for relations named level1_level2
                        // through level5_level6, so the loaded structure must contain them.
                        callaza_l_dsData.ReadXmlSchema( callaza_a_sXmlSchemaPath );
                        StringReader callaza_l_xString = new StringReader( callaza_l_sXmlDecrypt );
                        callaza_l_dsData.ReadXml( callaza_l_xString , XmlReadMode.Auto );
                        callaza_l_xString.Close( );
                    } else {
                        callaza_l_dsData.ReadXmlSchema( callaza_a_sXmlSchemaPath );
                        callaza_l_dsData.ReadXml( callaza_a_sXmlFilePath );
                    }
                } catch {
                    // Every failure in either branch ends up as this one message naming both
                    // paths, whether it is a missing file, a failed decryption or malformed XML.
                    // The inner exception is not attached.
                    throw new Exception( "Menu File or Schema not found: " + callaza_a_sXmlFilePath + " / " + callaza_a_sXmlSchemaPath );
                }
                if ( callaza_l_dsData.Tables.Contains( sTableLevel1 ) ) {
                    string callaza_l_sParentMenuItem = "";
                    // The filter is built by joining the language into a DataTable expression, and
                    // the rows are sorted by the id column, so the roots are read in id order.
                    // That order is lost in the Hashtable, which does not enumerate in insertion
                    // order.
                    DataRow[] dr1 = callaza_l_dsData.Tables[sTableLevel1].Select( "lng='" + callaza_a_sLng + "'" , "id" );
                    if ( dr1.Length != 0 ) {
                        foreach ( DataRow drTemp in dr1 ) {
                            // For each root, the out parameter returns the key of its subtree and
                            // the result is that subtree flattened into records.
                            callaza_l_alParameters = CALLAZA_m_GetMenuDescription( drTemp , callaza_a_sLng , out callaza_l_sParentMenuItem );
                            // Hashtable.Add throws on a duplicate key. Two roots whose subtrees
                            // contain no id with the add-on prefix both get the key "", so the
                            // second Add throws and the rethrow below fails the whole load. The
                            // same happens when two subtrees share their first prefixed id.
                            callaza_l_htMenus.Add( callaza_l_sParentMenuItem , callaza_l_alParameters );
                        }
                    } else {
                        base.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( "Selected Language not found in Menu File!" , 1 , "" , "" , "" );
                    }
                } else {
                    base.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( "Invalid Menu File!" , 1 , "" , "" , "" );
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            } finally {
                // Disposed in every case. The returned lists hold the cell values that were read
                // out of the rows, not the rows themselves, so they can still be used after the
                // DataSet is gone.
                if ( callaza_l_dsData != null ) {
                    callaza_l_dsData.Dispose( );
                }
            }
            return callaza_l_htMenus;
        }

        #endregion

        #region GET MENU DESCRIPTION M:EFAKTURY

        /// <summary>
        /// Flattens one level-1 row and all its descendants, depth first, into one list of ten-slot
        /// records: [0] level "1".."6", [1] "POPUP" or "STRING", [2] item id, [3] caption, [4]
        /// CALLAZA_e_MenuInfo, [5] image file, [6] beforeitem, [7] modul, [8] submodul, [9] demo
        /// flag. Every reader of the list steps by 10 and uses these offsets, so the slot order and
        /// count cannot change unless all readers change with it. Because the walk is depth first,
        /// a record's parent is always the nearest earlier record one level up, and the create
        /// methods rely on that order.
        /// </summary>
        private ArrayList CALLAZA_m_GetMenuDescription( DataRow dr1 , string callaza_a_sLng , out string callaza_a_sMainMenu ) {
            // One list for the whole subtree. Records are only appended in visiting order and are
            // never removed or reordered.
            ArrayList callaza_l_aList = new ArrayList( );
            // Set before the try because an out parameter must be assigned on every path. It stays
            // "" when no visited item id starts with the add-on prefix and code.
            callaza_a_sMainMenu = "";
            // Starting depth for the root record; its only use is to give poc its first value, 1.
            int level2 = 1;

            // Depth of the record being written. After a record is resolved, poc is raised by one,
            // and the decrement at the end of that record's loop body undoes it. Every sibling is
            // therefore written with the same level digit.
            int poc;

            // The relation names below join two of these table names with an underscore. Example:
            // level2 + "_" + level3 gives level2_level3.
            string sTableLevel1 = "level1";
            string sTableLevel2 = "level2";
            string sTableLevel3 = "level3";
            string sTableLevel4 = "level4";
            string sTableLevel5 = "level5";
            string sTableLevel6 = "level6";
            string itemId = "";

            try {
                poc = level2;
                // Slot 0, the level, is stored as text. The readers switch on "1" to "6" and
                // compare it as a string, so it has to stay a string.
                callaza_l_aList.Add( poc.ToString( ) );
                // Slot 1 starts as the placeholder "par" and becomes POPUP or STRING as soon as
                // the record's child rows are known.
                callaza_l_aList.Add( "par" );

                // Reads the cell by its column ordinal from a fresh ItemArray. A DBNull cell
                // becomes "" through ToString. If the column does not exist, Columns[...] returns
                // null and the call throws, which ends reading the file.
                itemId = dr1.ItemArray.GetValue( dr1.Table.Columns["item"].Ordinal ).ToString( );
                // Keeps the first qualifying id in visiting order: once the key is non-empty the
                // condition fails and the current value stays. Example: if the root id has no
                // prefix and the first level-2 child has one, the key is that child's id.
                callaza_a_sMainMenu = ( callaza_a_sMainMenu == "" && itemId.StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) ? itemId : callaza_a_sMainMenu;
                callaza_l_aList.Add( itemId );
                // Caption, image, beforeitem, modul, submodul and demo are stored as the raw cell
                // objects. The readers always call ToString first, and the (string) casts on slot
                // 6 run only after ToString showed a non-empty value.
                callaza_l_aList.Add( dr1.ItemArray.GetValue( dr1.Table.Columns["txt"].Ordinal ) );
                // Slot 4 holds the converted info value. The conversion looks only at the first
                // character, so an empty info cell throws and stops reading the whole file.
                callaza_l_aList.Add( this.CALLAZA_m_ConvertStringToMenuInfo( dr1.ItemArray.GetValue( dr1.Table.Columns["info"].Ordinal ).ToString( ) ) );
                callaza_l_aList.Add( dr1.ItemArray.GetValue( dr1.Table.Columns["img"].Ordinal ) );
                callaza_l_aList.Add( dr1.ItemArray.GetValue( dr1.Table.Columns["beforeitem"].Ordinal ) );
                callaza_l_aList.Add( dr1.ItemArray.GetValue( dr1.Table.Columns["modul"].Ordinal ) );
                callaza_l_aList.Add( dr1.ItemArray.GetValue( dr1.Table.Columns["submodul"].Ordinal ) );
                // Slot 9, the demo flag, is the tenth and last slot of a record. It is compared
                // with "Y" when captions are built and when permissions are checked.
                callaza_l_aList.Add( dr1.ItemArray.GetValue( dr1.Table.Columns["demo"].Ordinal ) );


                // GetChildRows(string) looks up the relation by its name. If the DataSet has no
                // relation with that name the call throws, which ends the whole load.
                DataRow[] callaza_l_drChildren = dr1.GetChildRows( sTableLevel1 + "_" + sTableLevel2 );
                // Each earlier record was resolved right after it was appended. So only the record
                // just added can still hold "par" at this depth, and the scan changes exactly that
                // one record, even though it walks the whole list in steps of 10.
                if ( callaza_l_drChildren.Length == 0 ) {
                    for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                        // Both slot 0 and slot 1 are compared as text. With the single & operator,
                        // both comparisons are evaluated for every record that is scanned.
                        if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                            callaza_l_aList[i + 1] = "STRING";
                        }
                    }
                } else {
                    for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                        if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                            // A record with at least one child row becomes POPUP. The create
                            // methods then add it as mt_POPUP, which gives it a SubMenus
                            // collection for its children.
                            callaza_l_aList[i + 1] = "POPUP";
                        }
                    }
                }
                // Moves to the child depth before the level-2 rows are appended. The matching
                // decrement comes after the level-2 loop.
                poc++;

                // Level2
                foreach ( DataRow drTemp in callaza_l_drChildren ) {

                    // Each child comes right after its parent and before its own children.
                    // Example: root A with children B (which has child C) and D gives records 1 A
                    // POPUP, 2 B POPUP, 3 C STRING and 2 D STRING, 40 list entries in all.
                    callaza_l_aList.Add( poc.ToString( ) );
                    callaza_l_aList.Add( "par" );

                    itemId = drTemp.ItemArray.GetValue( drTemp.Table.Columns["item"].Ordinal ).ToString( );
                    // The first-match rule for the key runs at every depth, so the key may come
                    // from any level; it is whichever qualifying id is reached first.
                    callaza_a_sMainMenu = ( callaza_a_sMainMenu == "" && itemId.StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) ? itemId : callaza_a_sMainMenu;
                    callaza_l_aList.Add( itemId );
                    callaza_l_aList.Add( drTemp.ItemArray.GetValue( drTemp.Table.Columns["txt"].Ordinal ) );
                    callaza_l_aList.Add( this.CALLAZA_m_ConvertStringToMenuInfo( drTemp.ItemArray.GetValue( drTemp.Table.Columns["info"].Ordinal ).ToString( ) ) );
                    callaza_l_aList.Add( drTemp.ItemArray.GetValue( drTemp.Table.Columns["img"].Ordinal ) );
                    callaza_l_aList.Add( drTemp.ItemArray.GetValue( drTemp.Table.Columns["beforeitem"].Ordinal ) );
                    callaza_l_aList.Add( drTemp.ItemArray.GetValue( drTemp.Table.Columns["modul"].Ordinal ) );
                    callaza_l_aList.Add( drTemp.ItemArray.GetValue( drTemp.Table.Columns["submodul"].Ordinal ) );
                    callaza_l_aList.Add( drTemp.ItemArray.GetValue( drTemp.Table.Columns["demo"].Ordinal ) );


                    // Child rows come back in the order the DataSet holds them. Unlike the roots,
                    // they are not sorted by id here.
                    DataRow[] childrens = drTemp.GetChildRows( sTableLevel2 + "_" + sTableLevel3 );

                    if ( childrens.Length == 0 ) {
                        for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                            if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                callaza_l_aList[i + 1] = "STRING";
                            }
                        }
                    } else {
                        for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                            if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                callaza_l_aList[i + 1] = "POPUP";
                            }
                        }
                    }
                    // Raises poc to 3 for this record's children. The decrement after the level-3
                    // loop brings it back to 2, so the next level-2 sibling is written with "2"
                    // again.
                    poc++;

                    // Level3
                    foreach ( DataRow drTemp_1 in childrens ) {

                        // Written at depth 3 because every increment above has been matched by a
                        // decrement before the next sibling.
                        callaza_l_aList.Add( poc.ToString( ) );
                        callaza_l_aList.Add( "par" );

                        itemId = drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["item"].Ordinal ).ToString( );
                        callaza_a_sMainMenu = ( callaza_a_sMainMenu == "" && itemId.StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) ? itemId : callaza_a_sMainMenu;
                        callaza_l_aList.Add( itemId );
                        callaza_l_aList.Add( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["txt"].Ordinal ) );
                        callaza_l_aList.Add( this.CALLAZA_m_ConvertStringToMenuInfo( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["info"].Ordinal ).ToString( ) ) );
                        callaza_l_aList.Add( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["img"].Ordinal ) );
                        callaza_l_aList.Add( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["beforeitem"].Ordinal ) );
                        callaza_l_aList.Add( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["modul"].Ordinal ) );
                        callaza_l_aList.Add( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["submodul"].Ordinal ) );
                        callaza_l_aList.Add( drTemp_1.ItemArray.GetValue( drTemp_1.Table.Columns["demo"].Ordinal ) );

                        DataRow[] childrens1 = drTemp_1.GetChildRows( sTableLevel3 + "_" + sTableLevel4 );

                        if ( childrens1.Length == 0 ) {
                            for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                                if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                    callaza_l_aList[i + 1] = "STRING";
                                }
                            }
                        } else {
                            for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                                if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                    callaza_l_aList[i + 1] = "POPUP";
                                }
                            }
                        }
                        poc++;

                        //Level4
                        foreach ( DataRow drTemp_2 in childrens1 ) {

                            callaza_l_aList.Add( poc.ToString( ) );
                            callaza_l_aList.Add( "par" );

                            itemId = drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["item"].Ordinal ).ToString( );
                            callaza_a_sMainMenu = ( callaza_a_sMainMenu == "" && itemId.StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) ? itemId : callaza_a_sMainMenu;
                            callaza_l_aList.Add( itemId );
                            callaza_l_aList.Add( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["txt"].Ordinal ) );
                            callaza_l_aList.Add( this.CALLAZA_m_ConvertStringToMenuInfo( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["info"].Ordinal ).ToString( ) ) );
                            callaza_l_aList.Add( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["img"].Ordinal ) );
                            callaza_l_aList.Add( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["beforeitem"].Ordinal ) );
                            callaza_l_aList.Add( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["modul"].Ordinal ) );
                            callaza_l_aList.Add( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["submodul"].Ordinal ) );
                            callaza_l_aList.Add( drTemp_2.ItemArray.GetValue( drTemp_2.Table.Columns["demo"].Ordinal ) );

                            DataRow[] childrens2 = drTemp_2.GetChildRows( sTableLevel4 + "_" + sTableLevel5 );

                            if ( childrens2.Length == 0 ) {
                                for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                                    if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                        callaza_l_aList[i + 1] = "STRING";
                                    }
                                }
                            } else {
                                for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                                    if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                        callaza_l_aList[i + 1] = "POPUP";
                                    }
                                }
                            }
                            poc++;

                            // Level5
                            foreach ( DataRow drTemp_3 in childrens2 ) {

                                callaza_l_aList.Add( poc.ToString( ) );
                                callaza_l_aList.Add( "par" );

                                itemId = drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["item"].Ordinal ).ToString( );
                                callaza_a_sMainMenu = ( callaza_a_sMainMenu == "" && itemId.StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) ? itemId : callaza_a_sMainMenu;
                                callaza_l_aList.Add( itemId );
                                callaza_l_aList.Add( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["txt"].Ordinal ) );
                                callaza_l_aList.Add( this.CALLAZA_m_ConvertStringToMenuInfo( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["info"].Ordinal ).ToString( ) ) );
                                callaza_l_aList.Add( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["img"].Ordinal ) );
                                callaza_l_aList.Add( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["beforeitem"].Ordinal ) );
                                callaza_l_aList.Add( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["modul"].Ordinal ) );
                                callaza_l_aList.Add( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["submodul"].Ordinal ) );
                                callaza_l_aList.Add( drTemp_3.ItemArray.GetValue( drTemp_3.Table.Columns["demo"].Ordinal ) );

                                DataRow[] childrens3 = drTemp_3.GetChildRows( sTableLevel5 + "_" + sTableLevel6 );

                                if ( childrens3.Length == 0 ) {
                                    for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                                        if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                            callaza_l_aList[i + 1] = "STRING";
                                        }
                                    }
                                } else {
                                    for ( int i = 0 ; i < callaza_l_aList.Count ; i += 10 ) {
                                        if ( callaza_l_aList[i].ToString( ) == poc.ToString( ) & callaza_l_aList[i + 1].ToString( ) == "par" ) {
                                            callaza_l_aList[i + 1] = "POPUP";
                                        }
                                    }
                                }
                                // Here poc is 6, the depth given to every level-6 row appended
                                // below.
                                poc++;

                                //Level6
                                foreach ( DataRow drTemp_4 in childrens3 ) {

                                    // Level-6 records are written as STRING straight away. Level 6
                                    // is the deepest table read and no relation below it is asked
                                    // for, so these records never become POPUP.
                                    callaza_l_aList.Add( poc.ToString( ) );
                                    callaza_l_aList.Add( "STRING" );

                                    itemId = drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["item"].Ordinal ).ToString( );
                                    callaza_a_sMainMenu = ( callaza_a_sMainMenu == "" && itemId.StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) ? itemId : callaza_a_sMainMenu;
                                    callaza_l_aList.Add( itemId );
                                    callaza_l_aList.Add( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["txt"].Ordinal ) );
                                    callaza_l_aList.Add( this.CALLAZA_m_ConvertStringToMenuInfo( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["info"].Ordinal ).ToString( ) ) );
                                    callaza_l_aList.Add( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["img"].Ordinal ) );
                                    callaza_l_aList.Add( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["beforeitem"].Ordinal ) );
                                    callaza_l_aList.Add( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["modul"].Ordinal ) );
                                    callaza_l_aList.Add( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["submodul"].Ordinal ) );
                                    callaza_l_aList.Add( drTemp_4.ItemArray.GetValue( drTemp_4.Table.Columns["demo"].Ordinal ) );
                                } // END_FOREACH_Level6 ................................................

                                // Each decrement undoes the increment made after its record was
                                // resolved. This one takes poc from 6 back to 5 for the next
                                // level-5 sibling, and the outer ones do the same for 4, 3 and 2.
                                poc--;
                            } // END_FOREACH_Level5 ................................................

                            poc--;
                        } // END_FOREACH_Level4 ................................................

                        poc--;
                    } // END_FOREACH_Level3 ................................................

                    poc--;
                } // END_FOREACH_Level2 ................................................

                // Brings poc back to the root depth of 1 after all of the root's children.
                poc--;
            } // END_TRY ................................................
            catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            } // END_CATCH ................................................
            // The list length is always a multiple of 10. The readers' i += 10 loops and their
            // offsets up to i + 9 depend on that.
            return callaza_l_aList;
        }

        #endregion

        #region CONVERT STRING TO MENUINFO M:EFAKTURY

        /// <summary>
        /// Casts the UTF-16 code of the first character to the enum. The result equals a named
        /// member only when that member's value is that character's code. Strings with the same
        /// first character give the same value, and an empty string makes the [0] index throw
        /// IndexOutOfRangeException.
        /// </summary>
        private CALLAZA_e_MenuInfo CALLAZA_m_ConvertStringToMenuInfo( string callaza_a_sString ) {
            return ( CALLAZA_e_MenuInfo )callaza_a_sString.ToCharArray( )[0];
        }

        #endregion

        #region EXIST MENUS M:EFAKTURY

        /// <summary>
        /// Counts the entries found under the module menu and returns true when at least one is
        /// found.
        /// </summary>
        private bool CALLAZA_m_ExistMenus( ) {
            bool callaza_l_bExist = false;
            int callaza_l_iMenus = 0;
            try {
                // Each entry is searched separately, starting at the module menu item the caller
                // fetched, so callaza_i_sboModuleMenuItem must be set before this runs.
                foreach ( DictionaryEntry callaza_l_deMenu in callaza_i_htMenus ) {
                    callaza_l_bExist = CALLAZA_m_ExistSelectedChilds( callaza_i_sboModuleMenuItem , callaza_l_deMenu );
                    callaza_l_iMenus += callaza_l_bExist ? 1 : 0;
                }
            } catch {
            }
            // An exception from the client API ends the loop silently, and the count reached so
            // far decides. Example: if the first entry enumerated is found and the second throws,
            // the result is true; if the first throws, the result is false.
            callaza_l_bExist = callaza_l_iMenus > 0;
            return callaza_l_bExist;
        }

        #endregion

        #region EXIST MENUS EXTENDED M:EFAKTURY

        private bool CALLAZA_m_ExistMenusExtended( ) {
            // Reports only the field set by CALLAZA_m_CreateMenusExtended and cleared by
            // CALLAZA_m_DeleteMenusExtended. The client menu is not inspected.
            return CALLAZA_p_MenuUserExtended;
        }

        #endregion

        #region EXIST SELECTED CHILDS M:EFAKTURY

        /// <summary>
        /// Searches down from the given menu for an item that belongs to the entry and whose UID
        /// starts with the entry key. It returns true on the first hit and false when every
        /// searched level fails.
        /// </summary>
        private bool CALLAZA_m_ExistSelectedChilds( SAPbouiCOM.MenuItem callaza_a_sboParentMenuItem , DictionaryEntry callaza_a_deMenu ) {
            bool callaza_l_bExist = false;
            // The root key from CALLAZA_m_GetMenuDescription. When it is "", IndexOf("") returns 0
            // for any UID, so any listed item counts as a hit.
            string callaza_l_sParentMenuUID = (string)callaza_a_deMenu.Key;
            // The flat record list. The Contains calls below search all ten slots of every record,
            // so the membership test compares a client UID with item ids, captions, beforeitem
            // values and the other slots alike.
            ArrayList callaza_l_alMenu = ( ArrayList )callaza_a_deMenu.Value;
            string callaza_l_sPomMenuUID = callaza_a_sboParentMenuItem.UID;

            ArrayList callaza_l_alMenuPOPUP = new ArrayList( );

            // Kontrola dokonci, ci pozadovane uID polozky
            foreach ( SAPbouiCOM.MenuItem callaza_l_sboMenu in callaza_a_sboParentMenuItem.SubMenus ) {

                // Pomocka fix FNC.
                string callaza_l_sUID;
                callaza_l_sUID = callaza_l_sboMenu.UID;

                // Only items listed in the entry are looked at. Client items that are not in the
                // description are neither matched nor searched below.
                if ( callaza_l_alMenu.Contains( callaza_l_sUID ) ) {

                    // Ak dane menu obsahuje parent alebo je rovnake ako i-parent -> ukonci cyklus
                    if ( callaza_l_sboMenu.UID.IndexOf( callaza_l_sParentMenuUID , 0 ) == 0 ) {
                        // IndexOf(key, 0) == 0 means the UID starts with the key. Example: key
                        // "AB1" matches "AB1" and "AB1x" but not "xAB1".
                        return true;
                    }

                    // Naplnenie pole menu typu POPUP
                    if ( callaza_l_sboMenu.Type == SAPbouiCOM.BoMenuType.mt_POPUP ) {
                        callaza_l_alMenuPOPUP.Add( callaza_l_sboMenu );
                    }
                }
            }
            // nacitaj polia typu popup
            foreach ( SAPbouiCOM.MenuItem callaza_l_sboMenuPopUp in callaza_l_alMenuPOPUP ) {
                // The recursion goes only into popups that are listed, so an add-on item under a
                // client popup that is not in the list is not found.
                if ( CALLAZA_m_ExistSelectedChilds( callaza_l_sboMenuPopUp , callaza_a_deMenu ) ) {
                    return true;
                }
            }
            // Reached when no searched level had a hit. The local is never set to true, so the
            // result is false.
            return callaza_l_bExist;
        }

        #endregion

        #region DELETE MENUS M:EFAKTURY

        /// <summary>
        /// Removes every entry's matching items and their subtrees, starting from the module menu.
        /// CALLAZA_m_UnLoadCallazaMenu empties the table afterwards.
        /// </summary>
        private void CALLAZA_m_DeleteMenus( ) {
            try {
                foreach ( DictionaryEntry callaza_l_deMenu in callaza_i_htMenus ) {
                    // Uses callaza_i_sboModuleMenuItem, so the caller must fetch it again first,
                    // as CALLAZA_m_UnLoadCallazaMenu does.
                    CALLAZA_m_DeleteSelectedChilds( callaza_i_sboModuleMenuItem , callaza_l_deMenu );
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            }
        }

        #endregion

        #region DELETE MENUS EXTENDED M:EFAKTURY

        /// <summary>
        /// Removes the extended-group items of every entry and then clears the flag, so
        /// CALLAZA_m_LoadCallazaExtendedMenu can run again.
        /// </summary>
        private void CALLAZA_m_DeleteMenusExtended( ) {
            try {
                foreach ( DictionaryEntry callaza_l_deMenu in callaza_i_htMenus ) {
                    CALLAZA_m_DeleteSelectedMenu( callaza_i_sboModuleMenuItem , callaza_l_deMenu , callaza_i_alInfoExtended );
                }
                // Reached only after every entry was processed without an exception.
                CALLAZA_p_MenuUserExtended = false;
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            }
        }

        #endregion

        #region DELETE MENU TREE M:EFAKTURY

        /// <summary>
        /// Removes an item and everything below it, children before the item itself. Each child's
        /// subtree is emptied first, then the child is removed, and the given item is removed last.
        /// </summary>
        private void CALLAZA_m_DeleteMenuTree( SAPbouiCOM.MenuItem callaza_a_sboParentMenuItem , SAPbouiCOM.MenuItem callaza_a_sboMenuItem ) {
            SAPbouiCOM.Menus callaza_l_sboSubMenus = null;

            try {
                // If reading SubMenus throws, the empty catch leaves the reference null, and the
                // item is removed without visiting any children.
                callaza_l_sboSubMenus = callaza_a_sboMenuItem.SubMenus;
            } catch {
            }
            if ( callaza_l_sboSubMenus != null ) {
                // Walks from the last index down so that removing a child does not shift the
                // indices still to be visited. Example: with three children it visits 2, then 1,
                // then 0.
                for ( int i = ( callaza_l_sboSubMenus.Count - 1 ) ; i > -1 ; i-- ) {
                    SAPbouiCOM.MenuItem callaza_l_sboSubMenuItem = callaza_l_sboSubMenus.Item( i );
                    CALLAZA_m_DeleteMenuTree( callaza_a_sboMenuItem , callaza_l_sboSubMenuItem );
                }
                // Removal always goes through the parent's collection. Both branches make the same
                // call once any children are gone.
                callaza_a_sboParentMenuItem.SubMenus.Remove( callaza_a_sboMenuItem );
            } else {
                callaza_a_sboParentMenuItem.SubMenus.Remove( callaza_a_sboMenuItem );
            }
            return;
        }

        #endregion

        #region DELETE SELECTED MENU M:EFAKTURY

        /// <summary>
        /// Removes the items whose info is in the given group from under the entry's root item. The
        /// root is looked up by key as a direct child of the given menu. The search reaches only
        /// two levels below the root: its children here and their children in
        /// CALLAZA_m_DeleteSelectedSubmenu. Selected items deeper than that remain.
        /// </summary>
        private void CALLAZA_m_DeleteSelectedMenu( SAPbouiCOM.MenuItem callaza_a_sboParentMenuItem , DictionaryEntry callaza_a_deMenu , ArrayList callaza_a_alInfo ) {
            CALLAZA_e_MenuInfo callaza_l_snSourceNetInfo;

            string callaza_l_sParentMenuUID = (string)callaza_a_deMenu.Key;
            ArrayList callaza_l_alMenu = ( ArrayList )callaza_a_deMenu.Value;
            ArrayList callaza_l_alMenuSelected = new ArrayList( );

            // Collects the item ids (slot 2) of records whose info value is in the given group.
            // Example: records A (normal) and E (extended) with the extended group select only E's
            // id.
            for ( int i = 0 ; i < callaza_l_alMenu.Count ; i += 10 ) {
                callaza_l_snSourceNetInfo = ( CALLAZA_e_MenuInfo )callaza_l_alMenu[i + 4];
                if ( callaza_a_alInfo.Contains( callaza_l_snSourceNetInfo ) ) {
                    callaza_l_alMenuSelected.Add( callaza_l_alMenu[i + 2] );
                }
            }

            // When no record is in the group, the client menu is not touched at all, not even
            // looked up.
            if ( callaza_l_alMenuSelected.Count > 0 ) {
                SAPbouiCOM.MenuItem callaza_l_sboParentMenuItem = callaza_a_sboParentMenuItem.SubMenus.Item( callaza_l_sParentMenuUID );
                SAPbouiCOM.Menus callaza_l_sboSubMenus = callaza_l_sboParentMenuItem.SubMenus;
                if ( callaza_l_sboSubMenus != null ) {
                    // Walks backward so that removals during the walk do not shift the children
                    // still to be checked.
                    for ( int i = ( callaza_l_sboSubMenus.Count - 1 ) ; i > -1 ; i-- ) {
                        SAPbouiCOM.MenuItem callaza_l_sboSubMenuItem = callaza_l_sboSubMenus.Item( i );
                        if ( callaza_l_alMenuSelected.Contains( callaza_l_sboSubMenuItem.UID ) ) {
                            // A selected popup is removed together with its whole subtree; a
                            // selected plain item is removed by UID through RemoveEx.
                            if ( callaza_l_sboSubMenuItem.Type == SAPbouiCOM.BoMenuType.mt_POPUP ) {
                                // Vymaz strom menu
                                CALLAZA_m_DeleteMenuTree( callaza_l_sboParentMenuItem , callaza_l_sboSubMenuItem );
                            } else {
                                callaza_l_sboParentMenuItem.SubMenus.RemoveEx( callaza_l_sboSubMenuItem.UID );
                            }
                        } else {
                            // A child that is not selected is kept, but its own selected children
                            // are removed, one level further down.
                            CALLAZA_m_DeleteSelectedSubmenu( callaza_l_sboParentMenuItem , callaza_l_sboSubMenuItem , callaza_l_alMenuSelected );
                        }
                    }
                } else {
                    // When the root has no submenu collection, the root itself is removed from the
                    // outer menu if its UID was selected.
                    if ( callaza_l_alMenuSelected.Contains( callaza_l_sboParentMenuItem.UID ) ) {
                        callaza_a_sboParentMenuItem.SubMenus.Remove( callaza_l_sboParentMenuItem );
                    }
                }
            }



            return;
        }

        #endregion

        #region DELETE SELECTED SUBMENU M:EFAKTURY

        /// <summary>
        /// Works on a single level: it removes the selected direct children of an item that stays.
        /// It does not call itself, so nothing below those children is examined separately.
        /// </summary>
        private void CALLAZA_m_DeleteSelectedSubmenu( SAPbouiCOM.MenuItem callaza_a_sboParentMenuItem , SAPbouiCOM.MenuItem callaza_a_sboMenuItem , ArrayList callaza_a_alMenuSelected ) {
            SAPbouiCOM.Menus callaza_l_sboSubMenus = callaza_a_sboMenuItem.SubMenus;
            if ( callaza_l_sboSubMenus != null ) {
                for ( int i = ( callaza_l_sboSubMenus.Count - 1 ) ; i > -1 ; i-- ) {
                    SAPbouiCOM.MenuItem callaza_l_sboSubMenuItem = callaza_l_sboSubMenus.Item( i );
                    if ( callaza_a_alMenuSelected.Contains( callaza_l_sboSubMenuItem.UID ) ) {
                        // A selected popup takes all of its descendants with it, whether or not
                        // they were selected.
                        if ( callaza_l_sboSubMenuItem.Type == SAPbouiCOM.BoMenuType.mt_POPUP ) {
                            // Vymaz strom menu
                            CALLAZA_m_DeleteMenuTree( callaza_a_sboMenuItem , callaza_l_sboSubMenuItem );
                        } else {
                            callaza_a_sboMenuItem.SubMenus.RemoveEx( callaza_l_sboSubMenuItem.UID );
                        }
                    }
                }
            } else {
                // With no submenu collection, the item itself is removed from its parent when its
                // UID is selected.
                if ( callaza_a_alMenuSelected.Contains( callaza_a_sboMenuItem.UID ) ) {
                    callaza_a_sboParentMenuItem.SubMenus.Remove( callaza_a_sboMenuItem );
                }
            }
            return;
        }

        #endregion

        #region DELETE SELECTED CHILDS M:EFAKTURY

        /// <summary>
        /// Removes every listed item whose UID starts with the entry key, together with its
        /// subtree. Listed popups without that prefix are kept and searched recursively.
        /// </summary>
        private void CALLAZA_m_DeleteSelectedChilds( SAPbouiCOM.MenuItem callaza_a_sboParentMenuItem , DictionaryEntry callaza_a_deMenu ) {

            string callaza_l_sParentMenuUID = (string)callaza_a_deMenu.Key;
            ArrayList callaza_l_alMenu = ( ArrayList )callaza_a_deMenu.Value;
            ArrayList callaza_l_alMenuPOPUP = new ArrayList( );
            string callaza_l_sPomMenuUID = callaza_a_sboParentMenuItem.UID;

            // A parent without children ends the recursion here.
            if ( callaza_a_sboParentMenuItem.SubMenus.Count > 0 ) {

                foreach ( SAPbouiCOM.MenuItem callaza_l_sboMenu in callaza_a_sboParentMenuItem.SubMenus ) {

                    // Pomocka fix FNC.
                    string callaza_l_sUID;
                    callaza_l_sUID = callaza_l_sboMenu.UID;

                    // Uses the same all-slots Contains test as CALLAZA_m_ExistSelectedChilds, so
                    // the existence check and the delete agree on which client items belong to an
                    // entry.
                    if ( callaza_l_alMenu.Contains( callaza_l_sUID ) ) {

                        // Ak dane menu obsahuje parent alebo je rovnake ako i-parent -> vymaz
                        if ( callaza_l_sboMenu.UID.IndexOf( callaza_l_sParentMenuUID , 0 ) == 0 ) {
                            // A matching item goes with all its children. It is not queued for
                            // recursion, since its subtree is already gone.
                            CALLAZA_m_DeleteMenuTree( callaza_a_sboParentMenuItem , callaza_l_sboMenu );
                        } else {
                            // vytvor pole menu typu POPUP
                            if ( callaza_l_sboMenu.Type == SAPbouiCOM.BoMenuType.mt_POPUP ) {
                                // Listed popups without the key prefix stay in the client; items
                                // further down inside them are checked after this loop.
                                callaza_l_alMenuPOPUP.Add( callaza_l_sboMenu );
                            }
                        }
                    }
                }
                // nacitaj polia typu popup
                foreach ( SAPbouiCOM.MenuItem callaza_l_sboMenuPopUp in callaza_l_alMenuPOPUP ) {
                    // Rekurzia
                    CALLAZA_m_DeleteSelectedChilds( callaza_l_sboMenuPopUp , callaza_a_deMenu );
                }


            }

            return;
        }

        #endregion

        #region CREATE MENUS M:EFAKTURY

        /// <summary>
        /// Creates the client items of every entry in record order. The six LevelN variables hold
        /// the latest item created or fetched at each depth and serve as parents for the next
        /// deeper record. An entry is handled by the normal pass while the add-on is active and by
        /// the upgrade pass while it is not.
        /// </summary>
        private void CALLAZA_m_CreateMenus( ) {
            try {
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel1 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel2 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel3 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel4 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel5 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel6 = null;
                ArrayList callaza_l_alMenu = new ArrayList( );
                // Insert position for SubMenus.Add, worked out again for each record from its slot
                // 6.
                int callaza_l_iItemPosition = 0;
                string callaza_l_sItemCaptionName = "";

                // Set again before the level switch for each normal-group record; the cases use it
                // through continue.
                bool bAllowForThisCompany = true;

                CALLAZA_e_MenuInfo callaza_l_snSourceNetInfo;

                // When a record's beforeitem names an item that has not been created yet, for
                // example one from an entry processed later, CALLAZA_m_GetMenuItemPosition returns
                // -1 and the item goes at the end instead.
                foreach ( DictionaryEntry callaza_l_deMenu in callaza_i_htMenus ) {
                    callaza_l_alMenu = ( ArrayList )callaza_l_deMenu.Value;

                    // Chooses the pass for the whole entry: the normal group while active, the
                    // upgrade pass while inactive.
                    if ( base.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive ) {

                        for ( int i = 0 ; i < callaza_l_alMenu.Count ; i += 10 ) {
                            callaza_l_snSourceNetInfo = ( CALLAZA_e_MenuInfo )callaza_l_alMenu[i + 4];

                            // Only records in the normal group are created here. Extended records
                            // wait for CALLAZA_m_CreateMenusExtended, and upgrade records are
                            // created only by the inactive branch below.
                            if ( callaza_i_alInfoNormal.Contains( callaza_l_snSourceNetInfo ) ) {
                                bAllowForThisCompany = CALLAZA_m_IsPermittedMenuItem( ref callaza_l_alMenu , i );

                                switch ( callaza_l_alMenu[i].ToString( ) ) {
                                    case "1":
                                        // continue inside the switch moves on to the next record
                                        // of the for loop, leaving the item uncreated and its
                                        // LevelN variable unchanged.
                                        if ( !bAllowForThisCompany ) { continue; }

                                        // An id with the add-on prefix and code is always added.
                                        // Any other id is added only when the parent lacks it;
                                        // when the client already has it, the existing item is
                                        // fetched so that later records can attach beneath it.
                                        if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) || !callaza_i_sboModuleMenuItem.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                // No beforeitem: the position equals the current
                                                // child count, which puts the item at the end.
                                                callaza_l_iItemPosition = callaza_i_sboModuleMenuItem.SubMenus.Count;
                                            } else {
                                                // Position is one past the named sibling; if that
                                                // sibling is missing (-1), the item goes at the end.
                                                // Example: siblings X, Y, Z and beforeitem Y give
                                                // index 1, so position 2.
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_i_sboModuleMenuItem , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_i_sboModuleMenuItem.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            // Caption is the record text, with " (demo)" appended
                                            // in demo mode when the demo flag is "Y".
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            // POPUP records are added as mt_POPUP so deeper
                                            // records can be added to their SubMenus; every other
                                            // record becomes mt_STRING.
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            // The image is set after Add because it is a property
                                            // of the item just created.
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel1 , callaza_l_alMenu , i );

                                        } else {
                                            // An existing item that does not carry the add-on
                                            // prefix is reused as a parent as it is; its caption,
                                            // position and image are not touched.
                                            callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                        break;
                                    // Levels 2 to 5 repeat the level-1 steps with the LevelN
                                    // variable one level up as the parent, and store the result in
                                    // their own LevelN variable for the next deeper level.
                                    case "2":
                                        if ( !bAllowForThisCompany ) { continue; }

                                        if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) || !callaza_l_sboMenuItemLevel1.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                        break;
                                    case "3":
                                        if ( !bAllowForThisCompany ) { continue; }

                                        if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) || !callaza_l_sboMenuItemLevel2.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel2.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel2 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel2.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel3 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                        break;
                                    case "4":
                                        if ( !bAllowForThisCompany ) { continue; }

                                        if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) || !callaza_l_sboMenuItemLevel3.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel3.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel3 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel3.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel4 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                        break;
                                    case "5":
                                        if ( !bAllowForThisCompany ) { continue; }

                                        if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) || !callaza_l_sboMenuItemLevel4.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel4.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel4 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel4.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel5 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                        break;
                                    case "6":
                                        if ( !bAllowForThisCompany ) { continue; }

                                        // Level-6 records skip the prefix and existence check that
                                        // levels 1 to 5 use, so Add is called for every allowed
                                        // one.
                                        if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                            callaza_l_iItemPosition = callaza_l_sboMenuItemLevel5.SubMenus.Count;
                                        } else {
                                            callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel5 , ( string )callaza_l_alMenu[i + 6] );
                                            callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel5.SubMenus.Count : callaza_l_iItemPosition;
                                        }
                                        callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                        if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                            callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                        } else {
                                            callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                        }
                                        CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel6 , callaza_l_alMenu , i );
                                        break;
                                }
                            }
                        }
                    } else {
                        // Upgrade pass, used while the add-on is inactive. The width 3 is passed
                        // to CALLAZA_m_DoplnNaPocetZnakov for every key part, and the Substring
                        // offsets below depend on it.
                        int callaza_l_iMenuLength = 3;
                        Hashtable callaza_l_htMenu1 = new Hashtable( );
                        Hashtable callaza_l_htMenu2 = new Hashtable( );
                        bool callaza_l_bLast;

                        // Returns true when any record of the entry is in the upgrade group. When
                        // none is, nothing at all is created for the entry, not even its level-1
                        // item.
                        callaza_l_bLast = CALLAZA_m_GetMenuStructure( ref callaza_l_htMenu1 , ref callaza_l_htMenu2 , callaza_l_alMenu , 10 , callaza_l_iMenuLength , callaza_i_alInfoUpgrade );
                        if ( callaza_l_bLast ) {
                            string callaza_l_sChild;
                            int callaza_l_iChild2;
                            int callaza_l_iChild3;
                            int callaza_l_iChild4;
                            int callaza_l_iChild5;

                            // Records are still handled in order. In this pass, though, a record
                            // at levels 2 to 6 outside the upgrade group clears its own LevelN
                            // variable and every deeper one. The next upgrade record below it then
                            // finds its parent null and rebuilds the missing ancestors from the
                            // structure keys.
                            for ( int i = 0 ; i < callaza_l_alMenu.Count ; i += 10 ) {
                                callaza_l_snSourceNetInfo = ( CALLAZA_e_MenuInfo )callaza_l_alMenu[i + 4];

                                switch ( callaza_l_alMenu[i].ToString( ) ) {
                                    case "1":
                                        // Level 1 is handled for every record here, with no group
                                        // or permission check: ids with the add-on prefix are
                                        // added, others are fetched as existing items.
                                        if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_i_sboModuleMenuItem.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_i_sboModuleMenuItem , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_i_sboModuleMenuItem.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel1 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                        break;
                                    case "2":
                                        if ( callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) {
                                                if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                    callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                                } else {
                                                    callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[i + 6] );
                                                    callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                                }
                                                callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                                if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                    callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                } else {
                                                    callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                }
                                                CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , i );

                                            } else {
                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                            }
                                        } else {
                                            // Clears this level and all deeper ones, so a later
                                            // upgrade descendant rebuilds its ancestors instead of
                                            // using the parent left over from earlier records.
                                            callaza_l_sboMenuItemLevel6 = null;
                                            callaza_l_sboMenuItemLevel5 = null;
                                            callaza_l_sboMenuItemLevel4 = null;
                                            callaza_l_sboMenuItemLevel3 = null;
                                            callaza_l_sboMenuItemLevel2 = null;
                                        }
                                        break;
                                    case "3":
                                        if ( callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) {
                                                // Rebuild step, used when the level-2 parent was
                                                // cleared: the record's own key leads to a level-2
                                                // record that is created or fetched first. For lists
                                                // from CALLAZA_m_GetMenuDescription, htMenu2 holds
                                                // every record index, so ContainsKey(i) is true.
                                                if ( callaza_l_sboMenuItemLevel2 == null && callaza_l_htMenu2.ContainsKey( i ) ) {
                                                    callaza_l_sChild = callaza_l_htMenu2[i].ToString( );
                                                    // Substring(callaza_l_iMenuLength + 1,
                                                    // callaza_l_iMenuLength) with width 3 is
                                                    // Substring(4, 3). It takes the last part of the key
                                                    // and assumes every CALLAZA_m_DoplnNaPocetZnakov
                                                    // result is exactly callaza_l_iMenuLength
                                                    // characters, so a key is 3 + 1 + 3 characters. If
                                                    // the built key is not in htMenu1, the indexer
                                                    // returns null and ToString() throws. That aborts
                                                    // the whole creation.
                                                    callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "2" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                    // Example with pad as CALLAZA_m_DoplnNaPocetZnakov
                                                    // at width 3: a level-3 key ending in pad(2) leads
                                                    // to pad(2) + "2" + pad(1), the second level-2
                                                    // record counted. Indexes are stored as int and read
                                                    // back with int.Parse.
                                                    callaza_l_iChild2 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                    // This ancestor test uses only the prefix namespace,
                                                    // not the prefix plus add-on code that the record
                                                    // test above uses, so any id with the prefix is
                                                    // added here instead of fetched.
                                                    if ( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                        if ( callaza_l_alMenu[callaza_l_iChild2 + 6].ToString( ) == "" ) {
                                                            callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                                        } else {
                                                            callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[callaza_l_iChild2 + 6] );
                                                            callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                                        }
                                                        callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 9].ToString( ) );
                                                        if ( callaza_l_alMenu[callaza_l_iChild2 + 1].ToString( ) == "POPUP" ) {
                                                            callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                        }
                                                        CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , callaza_l_iChild2 );
                                                    } else {
                                                        callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) );
                                                    }
                                                }
                                                // With the level-2 parent in place, the level-3
                                                // record itself gets its position, caption, type and
                                                // image the usual way.
                                                if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                    callaza_l_iItemPosition = callaza_l_sboMenuItemLevel2.SubMenus.Count;
                                                } else {
                                                    callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel2 , ( string )callaza_l_alMenu[i + 6] );
                                                    callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel2.SubMenus.Count : callaza_l_iItemPosition;
                                                }
                                                callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                                if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                    callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                } else {
                                                    callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                }
                                                CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel3 , callaza_l_alMenu , i );

                                            } else {
                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                            }
                                        } else {
                                            callaza_l_sboMenuItemLevel6 = null;
                                            callaza_l_sboMenuItemLevel5 = null;
                                            callaza_l_sboMenuItemLevel4 = null;
                                            callaza_l_sboMenuItemLevel3 = null;
                                        }
                                        break;
                                    case "4":
                                        if ( callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) {
                                                // The same rebuild, two levels deep: the level-3
                                                // ancestor's index is found first, and the level-2
                                                // ancestor is looked up from it only when the
                                                // level-2 variable is also null.
                                                if ( callaza_l_sboMenuItemLevel3 == null && callaza_l_htMenu2.ContainsKey( i ) ) {
                                                    callaza_l_sChild = callaza_l_htMenu2[i].ToString( );
                                                    callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "3" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                    callaza_l_iChild3 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                    // Each hop takes the parent part of one key as the
                                                    // count part of the next: record key, then a level-3
                                                    // key, then a level-2 key ending in pad(1).
                                                    if ( callaza_l_sboMenuItemLevel2 == null && callaza_l_htMenu2.ContainsKey( callaza_l_iChild3 ) ) {
                                                        callaza_l_sChild = callaza_l_htMenu2[callaza_l_iChild3].ToString( );
                                                        callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "2" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                        callaza_l_iChild2 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                        if ( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                            if ( callaza_l_alMenu[callaza_l_iChild2 + 6].ToString( ) == "" ) {
                                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                                            } else {
                                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[callaza_l_iChild2 + 6] );
                                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                                            }
                                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 9].ToString( ) );
                                                            if ( callaza_l_alMenu[callaza_l_iChild2 + 1].ToString( ) == "POPUP" ) {
                                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                            } else {
                                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                            }
                                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , callaza_l_iChild2 );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) );
                                                        }
                                                    }
                                                    // The level-3 ancestor is created or fetched
                                                    // whenever the level-3 variable was null, even when
                                                    // level 2 needed no rebuild.
                                                    if ( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                        if ( callaza_l_alMenu[callaza_l_iChild3 + 6].ToString( ) == "" ) {
                                                            callaza_l_iItemPosition = callaza_l_sboMenuItemLevel2.SubMenus.Count;
                                                        } else {
                                                            callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel2 , ( string )callaza_l_alMenu[callaza_l_iChild3 + 6] );
                                                            callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel2.SubMenus.Count : callaza_l_iItemPosition;
                                                        }
                                                        callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild3 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild3 + 9].ToString( ) );
                                                        if ( callaza_l_alMenu[callaza_l_iChild3 + 1].ToString( ) == "POPUP" ) {
                                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                        }
                                                        CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel3 , callaza_l_alMenu , callaza_l_iChild3 );
                                                    } else {
                                                        callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) );
                                                    }
                                                }
                                                if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                    callaza_l_iItemPosition = callaza_l_sboMenuItemLevel3.SubMenus.Count;
                                                } else {
                                                    callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel3 , ( string )callaza_l_alMenu[i + 6] );
                                                    callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel3.SubMenus.Count : callaza_l_iItemPosition;
                                                }
                                                callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                                if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                    callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                } else {
                                                    callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                }
                                                CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel4 , callaza_l_alMenu , i );

                                            } else {
                                                callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                            }
                                        } else {
                                            callaza_l_sboMenuItemLevel6 = null;
                                            callaza_l_sboMenuItemLevel5 = null;
                                            callaza_l_sboMenuItemLevel4 = null;
                                        }
                                        break;
                                    case "5":
                                        if ( callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) {
                                                // Levels 5 and 6 extend the same chain to three and
                                                // four hops; each hop runs only when the variable at
                                                // its level is null.
                                                if ( callaza_l_sboMenuItemLevel4 == null && callaza_l_htMenu2.ContainsKey( i ) ) {
                                                    callaza_l_sChild = callaza_l_htMenu2[i].ToString( );
                                                    callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "4" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                    callaza_l_iChild4 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                    if ( callaza_l_sboMenuItemLevel3 == null && callaza_l_htMenu2.ContainsKey( callaza_l_iChild4 ) ) {
                                                        callaza_l_sChild = callaza_l_htMenu2[callaza_l_iChild4].ToString( );
                                                        callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "3" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                        callaza_l_iChild3 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                        if ( callaza_l_sboMenuItemLevel2 == null && callaza_l_htMenu2.ContainsKey( callaza_l_iChild3 ) ) {
                                                            callaza_l_sChild = callaza_l_htMenu2[callaza_l_iChild3].ToString( );
                                                            callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "2" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                            callaza_l_iChild2 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                            if ( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                                if ( callaza_l_alMenu[callaza_l_iChild2 + 6].ToString( ) == "" ) {
                                                                    callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                                                } else {
                                                                    callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[callaza_l_iChild2 + 6] );
                                                                    callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                                                }
                                                                callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 9].ToString( ) );
                                                                if ( callaza_l_alMenu[callaza_l_iChild2 + 1].ToString( ) == "POPUP" ) {
                                                                    callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                                } else {
                                                                    callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                                }
                                                                CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , callaza_l_iChild2 );
                                                            } else {
                                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) );
                                                            }
                                                        }
                                                        if ( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                            if ( callaza_l_alMenu[callaza_l_iChild3 + 6].ToString( ) == "" ) {
                                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel2.SubMenus.Count;
                                                            } else {
                                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel2 , ( string )callaza_l_alMenu[callaza_l_iChild3 + 6] );
                                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel2.SubMenus.Count : callaza_l_iItemPosition;
                                                            }
                                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild3 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild3 + 9].ToString( ) );
                                                            if ( callaza_l_alMenu[callaza_l_iChild3 + 1].ToString( ) == "POPUP" ) {
                                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                            } else {
                                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                            }
                                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel3 , callaza_l_alMenu , callaza_l_iChild3 );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) );
                                                        }
                                                    }
                                                    if ( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                        if ( callaza_l_alMenu[callaza_l_iChild4 + 6].ToString( ) == "" ) {
                                                            callaza_l_iItemPosition = callaza_l_sboMenuItemLevel3.SubMenus.Count;
                                                        } else {
                                                            callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel3 , ( string )callaza_l_alMenu[callaza_l_iChild4 + 6] );
                                                            callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel3.SubMenus.Count : callaza_l_iItemPosition;
                                                        }
                                                        callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild4 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild4 + 9].ToString( ) );
                                                        if ( callaza_l_alMenu[callaza_l_iChild4 + 1].ToString( ) == "POPUP" ) {
                                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                        }
                                                        CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel4 , callaza_l_alMenu , callaza_l_iChild4 );
                                                    } else {
                                                        callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) );
                                                    }
                                                }
                                                if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                    callaza_l_iItemPosition = callaza_l_sboMenuItemLevel4.SubMenus.Count;
                                                } else {
                                                    callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel4 , ( string )callaza_l_alMenu[i + 6] );
                                                    callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel4.SubMenus.Count : callaza_l_iItemPosition;
                                                }
                                                callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                                if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                    callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                } else {
                                                    callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                }
                                                CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel5 , callaza_l_alMenu , i );

                                            } else {
                                                callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                            }
                                        } else {
                                            callaza_l_sboMenuItemLevel6 = null;
                                            callaza_l_sboMenuItemLevel5 = null;
                                        }
                                        break;
                                    case "6":
                                        if ( callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            // Unlike levels 2 to 5, a level-6 upgrade record is
                                            // added without checking its own id for the add-on
                                            // prefix and code.
                                            if ( callaza_l_sboMenuItemLevel5 == null && callaza_l_htMenu2.ContainsKey( i ) ) {
                                                callaza_l_sChild = callaza_l_htMenu2[i].ToString( );
                                                callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "5" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                callaza_l_iChild5 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                if ( callaza_l_sboMenuItemLevel4 == null && callaza_l_htMenu2.ContainsKey( callaza_l_iChild5 ) ) {
                                                    callaza_l_sChild = callaza_l_htMenu2[callaza_l_iChild5].ToString( );
                                                    callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "4" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                    callaza_l_iChild4 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                    if ( callaza_l_sboMenuItemLevel3 == null && callaza_l_htMenu2.ContainsKey( callaza_l_iChild4 ) ) {
                                                        callaza_l_sChild = callaza_l_htMenu2[callaza_l_iChild4].ToString( );
                                                        callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "3" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                        callaza_l_iChild3 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                        if ( callaza_l_sboMenuItemLevel2 == null && callaza_l_htMenu2.ContainsKey( callaza_l_iChild3 ) ) {
                                                            callaza_l_sChild = callaza_l_htMenu2[callaza_l_iChild3].ToString( );
                                                            callaza_l_sChild = callaza_l_sChild.Substring( callaza_l_iMenuLength + 1 , callaza_l_iMenuLength ) + "2" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_l_iMenuLength );
                                                            callaza_l_iChild2 = int.Parse( callaza_l_htMenu1[callaza_l_sChild].ToString( ) );
                                                            if ( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                                if ( callaza_l_alMenu[callaza_l_iChild2 + 6].ToString( ) == "" ) {
                                                                    callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                                                } else {
                                                                    callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[callaza_l_iChild2 + 6] );
                                                                    callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                                                }
                                                                callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild2 + 9].ToString( ) );
                                                                if ( callaza_l_alMenu[callaza_l_iChild2 + 1].ToString( ) == "POPUP" ) {
                                                                    callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                                } else {
                                                                    callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                                }
                                                                CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , callaza_l_iChild2 );
                                                            } else {
                                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild2 + 2].ToString( ) );
                                                            }
                                                        }
                                                        if ( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                            if ( callaza_l_alMenu[callaza_l_iChild3 + 6].ToString( ) == "" ) {
                                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel2.SubMenus.Count;
                                                            } else {
                                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel2 , ( string )callaza_l_alMenu[callaza_l_iChild3 + 6] );
                                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel2.SubMenus.Count : callaza_l_iItemPosition;
                                                            }
                                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild3 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild3 + 9].ToString( ) );
                                                            if ( callaza_l_alMenu[callaza_l_iChild3 + 1].ToString( ) == "POPUP" ) {
                                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                            } else {
                                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                            }
                                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel3 , callaza_l_alMenu , callaza_l_iChild3 );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild3 + 2].ToString( ) );
                                                        }
                                                    }
                                                    if ( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                        if ( callaza_l_alMenu[callaza_l_iChild4 + 6].ToString( ) == "" ) {
                                                            callaza_l_iItemPosition = callaza_l_sboMenuItemLevel3.SubMenus.Count;
                                                        } else {
                                                            callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel3 , ( string )callaza_l_alMenu[callaza_l_iChild4 + 6] );
                                                            callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel3.SubMenus.Count : callaza_l_iItemPosition;
                                                        }
                                                        callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild4 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild4 + 9].ToString( ) );
                                                        if ( callaza_l_alMenu[callaza_l_iChild4 + 1].ToString( ) == "POPUP" ) {
                                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                        } else {
                                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                        }
                                                        CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel4 , callaza_l_alMenu , callaza_l_iChild4 );
                                                    } else {
                                                        callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild4 + 2].ToString( ) );
                                                    }
                                                }
                                                if ( callaza_l_alMenu[callaza_l_iChild5 + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace ) ) {
                                                    if ( callaza_l_alMenu[callaza_l_iChild5 + 6].ToString( ) == "" ) {
                                                        callaza_l_iItemPosition = callaza_l_sboMenuItemLevel4.SubMenus.Count;
                                                    } else {
                                                        callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel4 , ( string )callaza_l_alMenu[callaza_l_iChild5 + 6] );
                                                        callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel4.SubMenus.Count : callaza_l_iItemPosition;
                                                    }
                                                    callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[callaza_l_iChild5 + 2].ToString( ) , callaza_l_alMenu[callaza_l_iChild5 + 3].ToString( ) , callaza_l_alMenu[callaza_l_iChild5 + 9].ToString( ) );
                                                    if ( callaza_l_alMenu[callaza_l_iChild5 + 1].ToString( ) == "POPUP" ) {
                                                        callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild5 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                                    } else {
                                                        callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[callaza_l_iChild5 + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                                    }
                                                    CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel5 , callaza_l_alMenu , callaza_l_iChild5 );
                                                } else {
                                                    callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Item( callaza_l_alMenu[callaza_l_iChild5 + 2].ToString( ) );
                                                }
                                            }
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel5.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel5 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel5.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel6 , callaza_l_alMenu , i );
                                        } else {
                                            // Only level 6 is cleared here, since no LevelN
                                            // variable lies deeper.
                                            callaza_l_sboMenuItemLevel6 = null;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            }
        }

        #endregion

        #region CREATE MENUS EXTENDED M:EFAKTURY

        /// <summary>
        /// Adds the Extended and LicenceExtended records to the menus made by the normal pass.
        /// Records of other groups at levels 2 to 6 are looked up with Item, not added, so their
        /// items must already be in the client. CALLAZA_m_LoadCallazaExtendedMenu calls this only
        /// after CALLAZA_m_ExistMenus found a root item. Upgrade records are neither added nor
        /// looked up, and their LevelN variable keeps its previous value. Nothing happens while the
        /// add-on is inactive.
        /// </summary>
        private void CALLAZA_m_CreateMenusExtended( ) {
            try {
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel1 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel2 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel3 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel4 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel5 = null;
                SAPbouiCOM.MenuItem callaza_l_sboMenuItemLevel6 = null;
                ArrayList callaza_l_alMenu = new ArrayList( );
                int callaza_l_iItemPosition = 0;
                string callaza_l_sItemCaptionName = "";

                bool bAllowForThisCompany = true;

                CALLAZA_e_MenuInfo callaza_l_snSourceNetInfo;

                foreach ( DictionaryEntry callaza_l_deMenu in callaza_i_htMenus ) {
                    callaza_l_alMenu = ( ArrayList )callaza_l_deMenu.Value;

                    if ( base.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive ) {

                        for ( int i = 0 ; i < callaza_l_alMenu.Count ; i += 10 ) {
                            callaza_l_snSourceNetInfo = ( CALLAZA_e_MenuInfo )callaza_l_alMenu[i + 4];

                            // Unlike the normal pass, permission is checked for every record
                            // whatever its group, and all six levels, level 1 included, skip
                            // refused records through continue.
                            bAllowForThisCompany = CALLAZA_m_IsPermittedMenuItem( ref callaza_l_alMenu , i );

                            switch ( callaza_l_alMenu[i].ToString( ) ) {
                                case "1":
                                    if ( !bAllowForThisCompany ) { continue; }

                                    // A level-1 id with the add-on prefix and code is added only
                                    // when the module menu lacks it; any other level-1 id is
                                    // fetched and must already be in the client.
                                    if ( callaza_l_alMenu[i + 2].ToString( ).StartsWith( base.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + base.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode ) ) {
                                        if ( !callaza_i_sboModuleMenuItem.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_i_sboModuleMenuItem.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_i_sboModuleMenuItem , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_i_sboModuleMenuItem.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel1 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    } else {
                                        callaza_l_sboMenuItemLevel1 = callaza_i_sboModuleMenuItem.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                    }
                                    break;
                                case "2":
                                    if ( !bAllowForThisCompany ) { continue; }

                                    if ( callaza_i_alInfoExtended.Contains( callaza_l_snSourceNetInfo ) ) {
                                        // The flag is set as soon as an Extended-group record is
                                        // reached, whether its item is added or already exists.
                                        // CALLAZA_m_LoadCallazaExtendedMenu then skips later calls
                                        // until CALLAZA_m_DeleteMenusExtended clears it.
                                        CALLAZA_p_MenuUserExtended = true;

                                        // Add runs only when the UID is missing under the current
                                        // parent. Otherwise the existing item becomes the parent
                                        // for deeper records, so a repeated call does not add it a
                                        // second time.
                                        if ( !callaza_l_sboMenuItemLevel1.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel1.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel1 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel1.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel2 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    } else {
                                        // Upgrade records are skipped without any lookup. Records
                                        // of the other groups are fetched with Item, so extended
                                        // children can be attached beneath items the normal pass
                                        // created.
                                        if ( !callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            callaza_l_sboMenuItemLevel2 = callaza_l_sboMenuItemLevel1.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    }
                                    break;
                                case "3":
                                    if ( !bAllowForThisCompany ) { continue; }

                                    if ( callaza_i_alInfoExtended.Contains( callaza_l_snSourceNetInfo ) ) {
                                        CALLAZA_p_MenuUserExtended = true;

                                        if ( !callaza_l_sboMenuItemLevel2.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel2.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel2 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel2.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel3 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    } else {
                                        if ( !callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            callaza_l_sboMenuItemLevel3 = callaza_l_sboMenuItemLevel2.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    }
                                    break;
                                case "4":
                                    if ( !bAllowForThisCompany ) { continue; }

                                    if ( callaza_i_alInfoExtended.Contains( callaza_l_snSourceNetInfo ) ) {
                                        CALLAZA_p_MenuUserExtended = true;

                                        if ( !callaza_l_sboMenuItemLevel3.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel3.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel3 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel3.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel4 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    } else {
                                        if ( !callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            callaza_l_sboMenuItemLevel4 = callaza_l_sboMenuItemLevel3.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    }
                                    break;
                                case "5":
                                    if ( !bAllowForThisCompany ) { continue; }

                                    if ( callaza_i_alInfoExtended.Contains( callaza_l_snSourceNetInfo ) ) {
                                        CALLAZA_p_MenuUserExtended = true;

                                        if ( !callaza_l_sboMenuItemLevel4.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel4.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel4 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel4.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel5 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    } else {
                                        if ( !callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            callaza_l_sboMenuItemLevel5 = callaza_l_sboMenuItemLevel4.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    }
                                    break;
                                case "6":
                                    if ( !bAllowForThisCompany ) { continue; }

                                    if ( callaza_i_alInfoExtended.Contains( callaza_l_snSourceNetInfo ) ) {
                                        CALLAZA_p_MenuUserExtended = true;

                                        if ( !callaza_l_sboMenuItemLevel5.SubMenus.Exists( callaza_l_alMenu[i + 2].ToString( ) ) ) {
                                            if ( callaza_l_alMenu[i + 6].ToString( ) == "" ) {
                                                callaza_l_iItemPosition = callaza_l_sboMenuItemLevel5.SubMenus.Count;
                                            } else {
                                                callaza_l_iItemPosition = CALLAZA_m_GetMenuItemPosition( callaza_l_sboMenuItemLevel5 , ( string )callaza_l_alMenu[i + 6] );
                                                callaza_l_iItemPosition = ( callaza_l_iItemPosition < 0 ) ? callaza_l_sboMenuItemLevel5.SubMenus.Count : callaza_l_iItemPosition;
                                            }
                                            callaza_l_sItemCaptionName = CALLAZA_m_SetMenuItemTxt( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_alMenu[i + 3].ToString( ) , callaza_l_alMenu[i + 9].ToString( ) );
                                            if ( callaza_l_alMenu[i + 1].ToString( ) == "POPUP" ) {
                                                callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_POPUP , callaza_l_iItemPosition );
                                            } else {
                                                callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Add( callaza_l_alMenu[i + 2].ToString( ) , callaza_l_sItemCaptionName , SAPbouiCOM.BoMenuType.mt_STRING , callaza_l_iItemPosition );
                                            }
                                            CALLAZA_m_SetMenuItemImage( callaza_l_sboMenuItemLevel6 , callaza_l_alMenu , i );

                                        } else {
                                            callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    } else {
                                        if ( !callaza_i_alInfoUpgrade.Contains( callaza_l_snSourceNetInfo ) ) {
                                            callaza_l_sboMenuItemLevel6 = callaza_l_sboMenuItemLevel5.SubMenus.Item( callaza_l_alMenu[i + 2].ToString( ) );
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            }
        }

        #endregion

        #region GET MENU STRUCTURE

        /// <summary>
        /// Gives each record a structure key of three parts: the running count of records at its
        /// level, the level digit, and a parent counter. Each count is passed through
        /// CALLAZA_m_DoplnNaPocetZnakov with width callaza_a_iMenuLength. htMenu1 maps key to
        /// record index and htMenu2 maps record index to key. The result is true when any record's
        /// info is in callaza_a_alInfo. Both tables are cleared first, so the caller's instances
        /// are refilled rather than replaced.
        /// </summary>
        private bool CALLAZA_m_GetMenuStructure( ref Hashtable callaza_a_htMenu1 , ref Hashtable callaza_a_htMenu2 , ArrayList callaza_a_alMenu , int callaza_a_iItems , int callaza_a_iMenuLength , ArrayList callaza_a_alInfo ) {
            bool bLast = false;
            callaza_a_htMenu1.Clear( );
            callaza_a_htMenu2.Clear( );
            int level1 = 0;
            int level2 = 0;
            int level3 = 0;
            int level4 = 0;
            int level5 = 0;
            int level6 = 0;
            // Fixed at 1 and never changed, so every level-2 key ends in pad(1). Lists from
            // CALLAZA_m_GetMenuDescription contain exactly one level-1 record.
            int parent1 = 1;
            int parent2 = 0;
            int parent3 = 0;
            int parent4 = 0;
            int parent5 = 0;
            // Level of the previous record, 0 before the first one. The parent counters compare
            // against it to tell a step down, a sibling, or a step back up.
            int polozka = 0;
            // The first record's level seeds polozka and the parent counters, so a list that
            // starts below level 1 still gets parent values. Lists from
            // CALLAZA_m_GetMenuDescription always begin at level 1 and take case "1".
            string ParentKey = callaza_a_alMenu[0].ToString( );
            switch ( ParentKey ) {
                case "1":
                    polozka = 0;
                    break;
                case "2":
                    polozka = 1;
                    break;
                case "3":
                    parent2 = 1;
                    polozka = 2;
                    break;
                case "4":
                    parent2 = 1;
                    parent3 = 1;
                    polozka = 3;
                    break;
                case "5":
                    parent2 = 1;
                    parent3 = 1;
                    parent4 = 1;
                    polozka = 4;
                    break;
                case "6":
                    parent2 = 1;
                    parent3 = 1;
                    parent4 = 1;
                    parent5 = 1;
                    polozka = 5;
                    break;
            }

            // The stride comes from callaza_a_iItems; the call in CALLAZA_m_CreateMenus passes 10,
            // the record width.
            for ( int i = 0 ; i < callaza_a_alMenu.Count ; i += callaza_a_iItems ) {

                CALLAZA_e_MenuInfo callaza_l_snSourceNetInfo = ( CALLAZA_e_MenuInfo )callaza_a_alMenu[i + 4];
                // Once true it stays true. Every record is still visited so that all keys get
                // built.
                bLast = bLast || callaza_a_alInfo.Contains( callaza_l_snSourceNetInfo );

                ParentKey = callaza_a_alMenu[i].ToString( );
                switch ( ParentKey ) {
                    case "1":
                        polozka = 1;
                        level1 += 1;
                        // Example with pad as CALLAZA_m_DoplnNaPocetZnakov: the second level-1
                        // record gets pad(2) + "1" + pad(1).
                        string sKey1 = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( level1 , callaza_a_iMenuLength ) + "1" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( 1 , callaza_a_iMenuLength );
                        // Add throws if a key repeats. The level counter in each key grows with
                        // every record at that level, which keeps keys distinct within one call.
                        callaza_a_htMenu1.Add( sKey1 , i );
                        break;
                    case "2":
                        // Coming back up from level 3 or deeper raises parent2 by one; after a
                        // level-1 or level-2 record, parent2 is reset to parent1. parent2 becomes
                        // the parent part of the following level-3 keys, while this level-2 key
                        // itself uses parent1.
                        if ( polozka > 2 ) {
                            parent2 += 1;
                        } else {
                            parent2 = parent1;
                        }
                        polozka = 2;
                        level2 += 1;
                        string sKey2 = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( level2 , callaza_a_iMenuLength ) + "2" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( parent1 , callaza_a_iMenuLength );
                        callaza_a_htMenu1.Add( sKey2 , i );
                        break;
                    case "3":
                        // A level-3 record after a record at depth 3 or less copies parent2; one
                        // that comes back up from level 4 or deeper raises parent3 by one instead.
                        if ( polozka <= 3 ) {
                            parent3 = parent2;
                        } else {
                            parent3 += 1;
                        }
                        polozka = 3;
                        level3 += 1;
                        // Example at width 3: with parent2 at 2, the fourth level-3 record gets
                        // pad(4) + "3" + pad(2), and CALLAZA_m_CreateMenus turns that back into
                        // pad(2) + "2" + pad(1).
                        string sKey3 = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( level3 , callaza_a_iMenuLength ) + "3" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( parent2 , callaza_a_iMenuLength );
                        callaza_a_htMenu1.Add( sKey3 , i );
                        break;
                    case "4":
                        if ( polozka <= 4 ) {
                            parent4 = parent3;
                        } else {
                            parent4 += 1;
                        }
                        polozka = 4;
                        level4 += 1;
                        string sKey4 = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( level4 , callaza_a_iMenuLength ) + "4" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( parent3 , callaza_a_iMenuLength );
                        callaza_a_htMenu1.Add( sKey4 , i );
                        break;
                    case "5":
                        if ( polozka <= 5 ) {
                            parent5 = parent4;
                        } else {
                            parent5 += 1;
                        }
                        polozka = 5;
                        level5 += 1;
                        string sKey5 = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( level5 , callaza_a_iMenuLength ) + "5" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( parent4 , callaza_a_iMenuLength );
                        callaza_a_htMenu1.Add( sKey5 , i );
                        break;
                    case "6":
                        // Level 6 uses parent5 as its parent part and changes no parent counter.
                        polozka = 6;
                        level6 += 1;
                        string sKey6 = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( level6 , callaza_a_iMenuLength ) + "6" + base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov( parent5 , callaza_a_iMenuLength );
                        callaza_a_htMenu1.Add( sKey6 , i );
                        break;
                }
            }
            // The reverse table is built from the finished forward table. Each record index was
            // added once, so Add here never meets a duplicate index.
            foreach ( object sItem in callaza_a_htMenu1.Keys ) {
                string sKey = sItem.ToString( );
                // The index was stored as a boxed int; it is read back through its text with
                // int.Parse.
                int iValue = int.Parse( callaza_a_htMenu1[sKey].ToString( ) );
                callaza_a_htMenu2.Add( iValue , sKey );
            }
            return bLast;
        }

        #endregion

        #region GET MENU ITEM POSITION M:EFAKTURY

        /// <summary>
        /// Returns the index right after the child with the given UID, or -1 when no child has it.
        /// </summary>
        private int CALLAZA_m_GetMenuItemPosition( SAPbouiCOM.MenuItem callaza_a_sboMenuItem , string callaza_a_sMenuUID ) {
            int callaza_l_iItemPosition = -1;
            SAPbouiCOM.Menus callaza_l_sboSubMenus = callaza_a_sboMenuItem.SubMenus;

            // The loop does not stop at a match, so with repeated UIDs the last match wins.
            for ( int i = 0 ; i < callaza_l_sboSubMenus.Count ; i++ ) {
                if ( callaza_l_sboSubMenus.Item( i ).UID == callaza_a_sMenuUID ) {
                    // Example: children at indices 0, 1, 2 with the UID at index 1 give 2.
                    callaza_l_iItemPosition = i + 1;
                }
            }
            return callaza_l_iItemPosition;
        }

        #endregion

        #region SET MENU ITEM TXT M:EFAKTURY

        /// <summary>
        /// Example: caption "Send" with demo flag "Y" in demo mode becomes "Send (demo)"; with flag
        /// "N", or outside demo mode, it stays "Send".
        /// </summary>
        private string CALLAZA_m_SetMenuItemTxt( string callaza_a_sMenuItem , string callaza_a_sMenuTxt , string callaza_a_sDemo ) {
            string callaza_l_sMenuItemTxt = callaza_a_sMenuTxt;
            // The flag check is an exact, case-sensitive string comparison, so "y" does not count.
            if ( CALLAZA_DEMO.CALLAZA_p_UseDemo && callaza_a_sDemo == "Y" ) {
                callaza_l_sMenuItemTxt += " (demo)";
            }
            return callaza_l_sMenuItemTxt;
        }

        #endregion

        #region SET MENU ITEM IMAGE M:EFAKTURY

        /// <summary>
        /// The image value is appended directly to CALLAZA_p_ImagesDirectoryPath, so that path must
        /// end with a directory separator. An empty value or a missing file leaves the item without
        /// an image and raises no error.
        /// </summary>
        private void CALLAZA_m_SetMenuItemImage( SAPbouiCOM.MenuItem callaza_a_sboMenuItem , ArrayList callaza_a_sMenu , int callaza_a_iPoc ) {
            // The image slot is read through ToString, so a DBNull cell from the file counts as
            // empty, the same as an empty string.
            if ( callaza_a_sMenu[callaza_a_iPoc + 5].ToString( ) != "" ) {
                string callaza_l_sPictureFileName = base.CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_ImagesDirectoryPath + callaza_a_sMenu[callaza_a_iPoc + 5].ToString( );
                if ( File.Exists( callaza_l_sPictureFileName ) ) {
                    callaza_a_sboMenuItem.Image = callaza_l_sPictureFileName;
                }
            }
        }

        #endregion

        #region ENABLED MENU ITEM M:EFAKTURY

        /// <summary>
        /// Returns CALLAZA_p_AddOnWasAllOK. When that is false, shows the localized message with
        /// %par1% replaced by the add-on name. Every call with a false result shows the message
        /// again.
        /// </summary>
        private bool CALLAZA_m_EnabledMenuItem( ) {
            bool callaza_l_bEnabledMenu = false;
            try {
                callaza_l_bEnabledMenu = CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK;
                if ( !callaza_l_bEnabledMenu ) {
                    // The key is built from the add-on code, this class's form name and a fixed
                    // message id, the same scheme the other message lookups in this class use.
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( callaza_i_clsAddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_EnabledMenuItem_01" );
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace( "%par1%" , CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_AddOnName );
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sErrMsg , 1 , "" , "" , "" );
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            }
            return callaza_l_bEnabledMenu;
        }

        #endregion

        #region IS PERMITTED MENU ITEM M:EFAKTURY

        /// <summary>
        /// In demo mode a record is allowed when it has no modul or its demo flag is "Y". Outside
        /// demo mode, a record without modul is always allowed. One with a modul is allowed only
        /// when CALLAZA_m_IsRegisteredModul accepts modul and submodul. Example: with modul set,
        /// demo "N" and demo mode on, the item is hidden.
        /// </summary>
        private bool CALLAZA_m_IsPermittedMenuItem( ref ArrayList callaza_a_alMenu , int callaza_a_iPoc ) {
            bool callaza_l_bIsPermitted = true;
            try {
                // Slot 7 is the modul and slot 8 the submodul of the record at callaza_a_iPoc. The
                // list is only read here, even though it is passed by ref.
                string callaza_l_sModul = callaza_a_alMenu[callaza_a_iPoc + 7].ToString( );

                if ( CALLAZA_DEMO.CALLAZA_p_UseDemo ) {
                    // In demo mode registration is not consulted at all;
                    // CALLAZA_m_IsRegisteredModul is not called.
                    callaza_l_bIsPermitted = callaza_l_sModul == "" || callaza_a_alMenu[callaza_a_iPoc + 9].ToString( ) == "Y";
                } else {
                    if ( callaza_l_sModul != "" ) {
                        // The submodul is passed exactly as read; an empty cell arrives as "".
                        callaza_l_bIsPermitted = base.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_IsRegisteredModul( callaza_l_sModul , callaza_a_alMenu[callaza_a_iPoc + 8].ToString( ) );
                    }
                }
            } catch ( Exception callaza_a_x ) {
                throw callaza_a_x;
            }
            return callaza_l_bIsPermitted;
        }

        #endregion


        // EVENTY SECTION --------------------------------------------------------------------------------------------------

        #region EVENT HANDLER FOR MENU ITEM EVENT M:EFAKTURY

        protected override void CALLAZA_m_MenuEvent_BeforeActionTRUE( ref SAPbouiCOM.MenuEvent pVal , out bool BubbleEvent ) {
            // Every case runs the same gate: add-on state first, then
            // CALLAZA_DEMO.CALLAZA_m_CheckDemo, whose message is shown when it refuses. Exceptions
            // from any case are swallowed so the base handler below still runs.
            try {
                // Filled by CALLAZA_m_CheckDemo through its out parameter; it is shown only when
                // that check refuses.
                string callaza_l_sMsg = "";

                // UIDs not listed here do nothing in this method and only reach the base handler
                // below.
                switch ( pVal.MenuUID ) {
                    case "CALLAZA_EF_NastaveniaS":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // Opens the form registered as CALLAZA_FDEFNAS and passes this
                                // menu object to the add-on.
                                CALLAZA_p_AddOn.CALLAZA_m_CreateForm( "CALLAZA_FDEFNAS" , this );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_InicializaciaPOSTAROV":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // Opens DFeUi.FormInstalacia through
                                // CALLAZA_m_InicializaciaPOSTAROV on a new context.
                                CALLAZA_m_InicializaciaPOSTAROV( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;
                    
                    case "CALLAZA_EF_InicializaciaSERVISU":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // The service installation form opens only when
                                // CALLAZA_p_RezimSpracovania is "A". Any other value shows the
                                // localized message instead.
                                if ( CALLAZA_p_AddOn.CALLAZA_p_RezimSpracovania == "A" ) {
                                    CALLAZA_m_InstalaciaSluzby( );
                                } else {
                                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_MenuEvent_BeforeActionTRUE_01" );
                                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sErrMsg , 1 , "" , "" , "" );
                                }
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }

                        }
                        break;

                    // This UID and CALLAZA_EF_KontrolaNastaveni run the same check form.
                    case "CALLAZA_EF_NKontrolaNastaveni":
                        if ( CALLAZA_m_EnabledMenuItem( ) && CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                CALLAZA_m_KontrolaNastaveni( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_KontrolaNastaveni":
                        if ( CALLAZA_m_EnabledMenuItem( ) && CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                CALLAZA_m_KontrolaNastaveni( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_PrijemPosty":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // Reads incoming mail; errors are reported inside
                                // CALLAZA_m_PrijemPosty, so none reach the catch here.
                                CALLAZA_m_PrijemPosty( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_Menu39725":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // Passes the click on to the client's own menu item with UID
                                // 39725, after the same gate as the add-on's own items.
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.ActivateMenuItem( "39725" );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_PrehladKomunikacie":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // Opens the communication overview form through
                                // CALLAZA_m_PrehladKomunikacie.
                                CALLAZA_m_PrehladKomunikacie( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_Menu15999":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // Passes the click on to the client's menu item with UID 15999,
                                // after the same gate.
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.ActivateMenuItem( "15999" );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    // The braces only give this case its own scope; the break inside them still
                    // ends the switch.
                    case "CALLAZA_EF_Mapper":
                        {
                            if (CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, CALLAZA_p_Bussiness, out callaza_l_sMsg))
                                {
                                    CALLAZA_m_Mapper();
                                }
                                else
                                {
                                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_l_sMsg, 1, "", "", "");
                                }
                            }
                            break;
                        }
                    case "CALLAZA_EF_SAPFORM_VXML":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                // The four CALLAZA_EF_SAPFORM cases act on the document shown in
                                // the form whose UID is CALLAZA_p_SAPFormUID.
                                CALLAZA_m_HandleMenuDocEFVXML( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_SAPFORM_ODOS":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                CALLAZA_m_HandleMenuDocEFODOS( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_SAPFORM_STAV":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                CALLAZA_m_HandleMenuDocEFSTAV( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                    case "CALLAZA_EF_SAPFORM_GXML":
                        if ( CALLAZA_m_EnabledMenuItem( ) ) {
                            if ( CALLAZA_DEMO.CALLAZA_m_CheckDemo( this , CALLAZA_p_Bussiness , out callaza_l_sMsg ) ) {
                                CALLAZA_m_HandleMenuDocEFGXML( );
                            } else {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_l_sMsg , 1 , "" , "" , "" );
                            }
                        }
                        break;

                }
            } catch ( Exception ) {
            }

            // Always runs, whether the switch finished or an exception was swallowed. BubbleEvent
            // is assigned only by the base handler, so this override never decides bubbling
            // itself.
            base.CALLAZA_m_MenuEvent_BeforeActionTRUE( ref pVal , out BubbleEvent );
        }

        #endregion

        #region CALLAZA MENU ACTIONS M:EFAKTURY

        /// <summary>
        /// Reads incoming messages with a short-lived context: created from the company
        /// configuration, used by a single Efaktura call, and disposed in finally.
        /// </summary>
        public void CALLAZA_m_PrijemPosty( ) {
            // Log-user list with the single entry 1; every Efaktura action in this class passes
            // the same list to p_UzivateliaLogu.
            int[] callaza_l_iLogovaciaUlohaUziavatela = new int[] { 1 };
            EfakturaKontext callaza_l_clsZahod = null;

            try {
                callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                Efaktura callaza_l_clsEfaktura = new Efaktura( callaza_l_clsZahod );
                callaza_l_clsEfaktura.p_UzivateliaLogu = callaza_l_iLogovaciaUlohaUziavatela;
                // While m_NacitajPostu runs, the library's progress and error messages go to the
                // status bar through SpracovatHlasenie.
                callaza_l_clsEfaktura.p_Hlasenie = SpracovatHlasenie;
                callaza_l_clsEfaktura.m_NacitajPostu( );
            } catch ( Exception callaza_a_x ) {
                // Errors appear both on the status bar and in a message box, with the exception
                // message only; the finally block still disposes the context.
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_PrijemPosty :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_PrijemPosty :: " + callaza_a_x.Message , 1 , CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel , "" , "" );
            } finally {
                // The null check covers a failure inside m_ZConfigu, when no context exists yet.
                if ( callaza_l_clsZahod != null ) { callaza_l_clsZahod.Dispose( ); }
            }
        }

        /// <summary>
        /// Opens the overview form. The context goes to the form, which p_VlastnikKontextu marks as
        /// its owner, and this method keeps no reference to it after m_Otvor.
        /// </summary>
        public void CALLAZA_m_PrehladKomunikacie( ) {
            try {
                EfakturaKontext callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                DFeUi.FormPrehlad callaza_l_clsForm = new DFeUi.FormPrehlad( CALLAZA_p_AddOn.CALLAZA_p_SboApplication , callaza_l_clsZahod );
                // Both flags are set before m_Otvor, in the same order as in the other form
                // openers here.
                callaza_l_clsForm.p_VlastneUdalosti = true;
                callaza_l_clsForm.p_VlastnikKontextu = true;
                callaza_l_clsForm.m_Otvor( );
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_PrehladKomunikacie :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                // Unlike CALLAZA_m_PrijemPosty, the box shows the full exception text including
                // the stack trace, with "Ok" as the button caption.
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_PrehladKomunikacie :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            }
        }

        /// <summary>
        /// Opens the mapper in its own window and hands the context's lifetime to it through a
        /// dispose callback.
        /// </summary>
        public void CALLAZA_m_Mapper()
        {
            EfakturaKontext callaza_l_clsZahod = null;
            try
            {
                callaza_l_clsZahod = EfakturaKontext.m_ZConfigu(CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
                // The dispose callback captures this second local because callaza_l_clsZahod is
                // set to null right after the hand-over. A lambda over callaza_l_clsZahod would
                // see null when it runs.
                EfakturaKontext clsZahod = callaza_l_clsZahod;
                // Passes the context's connection, platform, company database and common database;
                // the fifth argument is null. Once this call succeeds, the lambda is the only path
                // that disposes the context.
                DFeMapper.MapperHost.m_Otvor(callaza_l_clsZahod.p_Connection, callaza_l_clsZahod.p_Platform, callaza_l_clsZahod.p_CompanyDb, callaza_l_clsZahod.p_CommonDb, null, () => clsZahod.Dispose());
                // Clearing the local marks the hand-over: if the status-bar call below throws, the
                // catch no longer disposes a context the mapper now owns.
                callaza_l_clsZahod = null;
                // The success text appears only after m_Otvor returned without an exception.
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(
                    "dFeMapper sa otvara v samostatnom okne.",
                    BoMessageTime.bmt_Short,
                    BoStatusBarMessageType.smt_Success);
            }
            catch (Exception callaza_a_x)
            {
                // Disposes only when the hand-over did not happen. A failure in Dispose itself is
                // ignored so the error message below still appears.
                if (callaza_l_clsZahod != null) try { callaza_l_clsZahod.Dispose(); } catch { }
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(
                    callaza_i_sFormName + ".CALLAZA_m_Mapper :: " + callaza_a_x.Message,
                    BoMessageTime.bmt_Long,
                    BoStatusBarMessageType.smt_Error);
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                    callaza_i_sFormName + ".CALLAZA_m_Mapper :: " + callaza_a_x.Message,
                    1,
                    CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel,
                    "",
                    "");
            }
        }

        /// <summary>
        /// Opens DFeUi.FormKontroly with p_Kontrola set to "OP" before m_Otvor; the context is
        /// handed to the form as in the overview opener.
        /// </summary>
        public void CALLAZA_m_KontrolaNastaveni( ) {
            try {
                EfakturaKontext callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                DFeUi.FormKontroly callaza_l_clsFormular = new DFeUi.FormKontroly( CALLAZA_p_AddOn.CALLAZA_p_SboApplication , callaza_l_clsZahod );
                callaza_l_clsFormular.p_Kontrola = "OP";
                callaza_l_clsFormular.p_VlastneUdalosti = true;
                callaza_l_clsFormular.p_VlastnikKontextu = true;
                callaza_l_clsFormular.m_Otvor( );
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_KontrolaNastaveni :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_KontrolaNastaveni :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            }
        }

        /// <summary>
        /// Opens DFeUi.FormInstalacia on a new context that the form is marked as owning.
        /// </summary>
        public void CALLAZA_m_InicializaciaPOSTAROV( ) {
            try {
                EfakturaKontext callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                DFeUi.FormInstalacia callaza_l_clsFormular = new DFeUi.FormInstalacia( CALLAZA_p_AddOn.CALLAZA_p_SboApplication , callaza_l_clsZahod );
                callaza_l_clsFormular.p_VlastneUdalosti = true;
                callaza_l_clsFormular.p_VlastnikKontextu = true;
                callaza_l_clsFormular.m_Otvor( );
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_InicializaciaPOSTAROV :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_InicializaciaPOSTAROV :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            }
        }

        /// <summary>
        /// Opens DFeUi.FormInstalaciaSluzby on a new context owned by the form; the menu handler
        /// calls it only after its mode check.
        /// </summary>
        public void CALLAZA_m_InstalaciaSluzby( ) {
            try {
                EfakturaKontext callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                DFeUi.FormInstalaciaSluzby callaza_l_clsFormular = new DFeUi.FormInstalaciaSluzby( CALLAZA_p_AddOn.CALLAZA_p_SboApplication , callaza_l_clsZahod );
                callaza_l_clsFormular.p_VlastneUdalosti = true;
                callaza_l_clsFormular.p_VlastnikKontextu = true;
                callaza_l_clsFormular.m_Otvor( );
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_InstalaciaSluzby :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_InstalaciaSluzby :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            }
        }

        /// <summary>
        /// Validates the document in the form CALLAZA_p_SAPFormUID. DocEntry and ObjType come from
        /// row 0 of that form's first DBDataSource, and "SFT" is passed as the fallback validator.
        /// The context is created only after both checks pass and is disposed in finally.
        /// </summary>
        private void CALLAZA_m_HandleMenuDocEFVXML( ) {
            // Passed as p_ZaloznyValidator; among the actions here, only validation sets that
            // property.
            string sValidator = "SFT";
            int[] logovaciaUlohaUziavatela = new int[] { 1 };
            EfakturaKontext callaza_l_clsZahod = null;

            try {
                // The (object) cast picks the Item overload that takes an index; the document
                // fields are then read from row 0.
                SAPbouiCOM.DBDataSource zdrojoveDatoveTabulky = CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item( CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID ).DataSources.DBDataSources.Item( ( object )0 );
                // Trim removes padding from the client value. Example: " 125 " becomes "125",
                // which int.Parse accepts later.
                string sDocEntry = zdrojoveDatoveTabulky.GetValue( "DocEntry" , 0 ).Trim( );
                string sObjType = "";
                // If reading ObjType throws, the empty catch keeps "" and the fallback below
                // applies.
                try {
                    sObjType = zdrojoveDatoveTabulky.GetValue( "ObjType" , 0 ).Trim( );
                } catch {
                }
                if ( string.IsNullOrEmpty( sObjType ) ) {
                    // Fallback object type "13" when none could be read, or the value read was
                    // empty.
                    sObjType = "13";
                }

                // Without a DocEntry, no context is created and nothing is validated; only the
                // localized _01 message appears.
                if ( string.IsNullOrEmpty( sDocEntry ) ) {
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                        CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFVXML_01" ) , 1 , "" , "" , "" );
                } else {
                    string dokumentPostarUlozeny;
                    dokumentPostarUlozeny = CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie;
                    // Null and whitespace-only values both end up as "", so the next check treats
                    // them the same.
                    dokumentPostarUlozeny = dokumentPostarUlozeny == null ? "" : dokumentPostarUlozeny.Trim( );

                    // A missing value shows the _02 message, and again no context is created.
                    if ( string.IsNullOrEmpty( dokumentPostarUlozeny ) ) {
                        CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                            CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFVXML_02" ) , 1 , "" , "" , "" );
                    } else {
                        callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                        Efaktura callaza_l_clsEfaktura = new Efaktura( callaza_l_clsZahod );
                        callaza_l_clsEfaktura.p_ZaloznyValidator = sValidator;
                        callaza_l_clsEfaktura.p_UzivateliaLogu = logovaciaUlohaUziavatela;
                        callaza_l_clsEfaktura.p_Hlasenie = SpracovatValidaciu;
                        // int.Parse throws FormatException for a non-numeric DocEntry. The catch
                        // below shows it, and finally disposes the context.
                        callaza_l_clsEfaktura.m_Validuj( sObjType , int.Parse( sDocEntry ) , dokumentPostarUlozeny );
                    }
                }
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFVXML :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFVXML :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            } finally {
                if ( callaza_l_clsZahod != null ) { callaza_l_clsZahod.Dispose( ); }
            }
        }

        /// <summary>
        /// Sends the document. It reads DocEntry and ObjType and makes the same two checks as
        /// validation, with its own _01 and _02 keys, then calls m_Odosli with no fallback
        /// validator.
        /// </summary>
        private void CALLAZA_m_HandleMenuDocEFODOS( ) {
            int[] logovaciaUlohaUziavatela = new int[] { 1 };
            EfakturaKontext callaza_l_clsZahod = null;

            try {
                SAPbouiCOM.DBDataSource zdrojoveDatoveTabulky = CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item( CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID ).DataSources.DBDataSources.Item( ( object )0 );
                string sDocEntry = zdrojoveDatoveTabulky.GetValue( "DocEntry" , 0 ).Trim( );
                string sObjType = "";
                try {
                    sObjType = zdrojoveDatoveTabulky.GetValue( "ObjType" , 0 ).Trim( );
                } catch {
                }
                if ( string.IsNullOrEmpty( sObjType ) ) {
                    sObjType = "13";
                }

                if ( string.IsNullOrEmpty( sDocEntry ) ) {
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                        CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFODOS_01" ) , 1 , "" , "" , "" );
                } else {
                    string dokumentPostarUlozeny;
                    dokumentPostarUlozeny = CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie;
                    dokumentPostarUlozeny = dokumentPostarUlozeny == null ? "" : dokumentPostarUlozeny.Trim( );

                    if ( string.IsNullOrEmpty( dokumentPostarUlozeny ) ) {
                        CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                            CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFODOS_02" ) , 1 , "" , "" , "" );
                    } else {
                        callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                        Efaktura callaza_l_clsEfaktura = new Efaktura( callaza_l_clsZahod );
                        callaza_l_clsEfaktura.p_UzivateliaLogu = logovaciaUlohaUziavatela;
                        callaza_l_clsEfaktura.p_Hlasenie = SpracovatOdoslanie;
                        // The trimmed CALLAZA_p_PostarPreOdoslanie value is the third argument, as
                        // in validation; SpracovatOdoslanie receives the messages.
                        callaza_l_clsEfaktura.m_Odosli( sObjType , int.Parse( sDocEntry ) , dokumentPostarUlozeny );
                    }
                }
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFODOS :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFODOS :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            } finally {
                if ( callaza_l_clsZahod != null ) { callaza_l_clsZahod.Dispose( ); }
            }
        }

        /// <summary>
        /// Asks for the status of a sent document through m_ZistiStav. Inputs, checks and disposal
        /// follow CALLAZA_m_HandleMenuDocEFODOS, and messages go through SpracovatStavOdoslanych.
        /// </summary>
        private void CALLAZA_m_HandleMenuDocEFSTAV( ) {
            int[] logovaciaUlohaUziavatela = new int[] { 1 };
            EfakturaKontext callaza_l_clsZahod = null;

            try {
                SAPbouiCOM.DBDataSource zdrojoveDatoveTabulky = CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item( CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID ).DataSources.DBDataSources.Item( ( object )0 );
                string sDocEntry = zdrojoveDatoveTabulky.GetValue( "DocEntry" , 0 ).Trim( );
                string sObjType = "";
                try {
                    sObjType = zdrojoveDatoveTabulky.GetValue( "ObjType" , 0 ).Trim( );
                } catch {
                }
                if ( string.IsNullOrEmpty( sObjType ) ) {
                    sObjType = "13";
                }

                if ( string.IsNullOrEmpty( sDocEntry ) ) {
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                        CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFSTAV_01" ) , 1 , "" , "" , "" );
                } else {
                    string dokumentPostarUlozeny;
                    dokumentPostarUlozeny = CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie;
                    dokumentPostarUlozeny = dokumentPostarUlozeny == null ? "" : dokumentPostarUlozeny.Trim( );

                    if ( string.IsNullOrEmpty( dokumentPostarUlozeny ) ) {
                        CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                            CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFSTAV_02" ) , 1 , "" , "" , "" );
                    } else {
                        callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                        Efaktura callaza_l_clsEfaktura = new Efaktura( callaza_l_clsZahod );
                        callaza_l_clsEfaktura.p_UzivateliaLogu = logovaciaUlohaUziavatela;
                        callaza_l_clsEfaktura.p_Hlasenie = SpracovatStavOdoslanych;
                        callaza_l_clsEfaktura.m_ZistiStav( sObjType , int.Parse( sDocEntry ) , dokumentPostarUlozeny );
                    }
                }
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFSTAV :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFSTAV :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            } finally {
                if ( callaza_l_clsZahod != null ) { callaza_l_clsZahod.Dispose( ); }
            }
        }

        /// <summary>
        /// Generates the XML of the document the same way; generating sends nothing, so no
        /// e-postman is needed, and progress goes through SpracovatHlasenie.
        /// </summary>
        private void CALLAZA_m_HandleMenuDocEFGXML( ) {
            int[] logovaciaUlohaUziavatela = new int[] { 1 };
            EfakturaKontext callaza_l_clsZahod = null;

            try {
                SAPbouiCOM.DBDataSource zdrojoveDatoveTabulky = CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item( CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID ).DataSources.DBDataSources.Item( ( object )0 );
                string sDocEntry = zdrojoveDatoveTabulky.GetValue( "DocEntry" , 0 ).Trim( );
                string sObjType = "";
                try {
                    sObjType = zdrojoveDatoveTabulky.GetValue( "ObjType" , 0 ).Trim( );
                } catch {
                }
                if ( string.IsNullOrEmpty( sObjType ) ) {
                    sObjType = "13";
                }

                // Only the DocEntry check guards context creation here; m_Generuj takes just the
                // object type and the entry.
                if ( string.IsNullOrEmpty( sDocEntry ) ) {
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(
                        CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu( CALLAZA_p_AddOn.CALLAZA_p_AddOnCode , callaza_i_sFormName , "CALLAZA_m_HandleMenuDocEFGXML_01" ) , 1 , "" , "" , "" );
                } else {
                    callaza_l_clsZahod = EfakturaKontext.m_ZConfigu( CALLAZA_p_AddOn.CALLAZA_p_SboCompany );
                    Efaktura callaza_l_clsEfaktura = new Efaktura( callaza_l_clsZahod );
                    callaza_l_clsEfaktura.p_UzivateliaLogu = logovaciaUlohaUziavatela;
                    callaza_l_clsEfaktura.p_Hlasenie = SpracovatHlasenie;
                    callaza_l_clsEfaktura.m_Generuj( sObjType , int.Parse( sDocEntry ) );
                }
            } catch ( Exception callaza_a_x ) {
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFGXML :: " + callaza_a_x.Message , BoMessageTime.bmt_Long , BoStatusBarMessageType.smt_Error );
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox( callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFGXML :: " + callaza_a_x.ToString( ) , 1 , "Ok" , "" , "" );
            } finally {
                if ( callaza_l_clsZahod != null ) { callaza_l_clsZahod.Dispose( ); }
            }
        }

        #endregion


        #region METHODs M:Other
        /// <summary>
        /// Maps a library message to the status bar: bChyba true gives a long error, false a short
        /// success. CALLAZA_m_PrijemPosty and CALLAZA_m_HandleMenuDocEFGXML use it.
        /// </summary>
        private void SpracovatHlasenie( string sText , bool bChyba ) {
            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( sText , bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short , bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success );
        }

        /// <summary>
        /// Validation reporter with the same mapping, wired only in CALLAZA_m_HandleMenuDocEFVXML.
        /// Example: ("x", false) shows "x" briefly as success.
        /// </summary>
        private void SpracovatValidaciu( string sText , bool bChyba ) {
            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( sText , bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short , bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success );
        }

        /// <summary>
        /// Sending reporter, wired in CALLAZA_m_HandleMenuDocEFODOS; ("x", true) shows "x" as a
        /// long error.
        /// </summary>
        private void SpracovatOdoslanie( string sText , bool bChyba ) {
            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( sText , bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short , bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success );
        }

        /// <summary>
        /// Status-query reporter, wired in CALLAZA_m_HandleMenuDocEFSTAV, with the same long-error
        /// or short-success mapping.
        /// </summary>
        private void SpracovatStavOdoslanych( string sText , bool bChyba ) {
            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText( sText , bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short , bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success );
        }
        #endregion

    }
}
