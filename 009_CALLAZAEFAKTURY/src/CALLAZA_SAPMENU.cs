/*
 * Builds, extends and removes the add-on's entries in the SAP Business One menu from an XML menu
 * description, and handles the add-on's menu clicks. CALLAZA_m_LoadCallazaMenu reads the
 * description into callaza_i_htMenus, one flat list of ten-slot entries per top-level row. It then
 * creates the Normal and Licence entries, or the Upgrade entries when the add-on is not active.
 * CALLAZA_m_LoadCallazaExtendedMenu later hangs Extended entries under them, and the unload
 * methods walk the same table to remove entries, so a load has to come first. Menu clicks are
 * checked against add-on status and demo mode before a form opens or a CALLAZA.EFAKTURY library
 * action runs on a context built from the SBO company.
 */
using System;
using System.Data;
using System.Collections;
using SAPbouiCOM;

using CALLAZA.Base;
using CALLAZA.Base.Menu;
using CALLAZA.Base.AddOn;

namespace CALLAZA.EFAKTURY
{
	/// <summary>
	/// Obsluha menu
	/// </summary>
	public class CALLAZA_SAPMENU : CALLAZA_Menu
	{
        #region Declarations
		/// <summary>
		/// AddOn class.
		/// </summary>
        CALLAZA_AddOn callaza_i_clsAddOn;
		/// <summary>
		/// The user module menu.
		/// </summary>
        MenuItem callaza_i_sboModuleMenuItem;
		/// <summary>
		/// The CallazaMenu extended status.
		/// </summary>
        bool callaza_i_bMenuUserExtended;
		/// <summary>
		/// The form name.
		/// </summary>
        string callaza_i_sFormName = "CALLAZA_SAPMENU";
		/// <summary>
		/// The error message.
		/// </summary>
        string callaza_i_sErrMsg = string.Empty;

		/// <summary>
		/// The user menu hashtable.
		/// </summary>
        Hashtable callaza_i_htMenus = new Hashtable();
		/// <summary>
		/// The arraylist includes menus of Licence and Normal informations.
		/// </summary>
        ArrayList callaza_i_alInfoNormal = new ArrayList();
		/// <summary>
		/// The arraylist includes menus of Licence and Extended informations.
		/// </summary>
        ArrayList callaza_i_alInfoExtended = new ArrayList();
        /// <summary>
		/// The arraylist includes menus of Licence and Upgrade informations.
		/// </summary>
        ArrayList callaza_i_alInfoUpgrade = new ArrayList();
        
        #endregion
        #region Declarations
        string callaza_i_sKodCiselnika = "";
        #endregion

        #region Declarations
        string callaza_i_sRptName = "";
		string callaza_i_sRptLocation = "";
		Hashtable callaza_i_htRptParams = new Hashtable();
		#endregion

        /// <summary>
        /// The add-on is kept in a field of its own as well as being passed to the base. The
        /// properties below and every menu handler reach the SBO application, the company and the
        /// add-on settings through this field.
        /// </summary>
        public CALLAZA_SAPMENU(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sMenuName)
			:
			base(callaza_a_clsAddOn, callaza_a_sMenuName)
		{
			this.callaza_i_clsAddOn = callaza_a_clsAddOn;
		}


        #region Modular Framework Specific

        /// <summary>
        /// Returns the add-on given to the constructor. The create methods read its prefix, add-on
        /// code and active flag through it, and the handlers read its form UID and settings.
        /// </summary>
        public CALLAZA_AddOn CALLAZA_p_AddOn
		{
			get { return callaza_i_clsAddOn; }
		}
		/// <summary>
		/// Gives the add-on's business object to the demo checks and to the message captions used
		/// in the error boxes of the actions.
		/// </summary>
		public CALLAZA_Bussiness CALLAZA_p_Bussiness
		{
			get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; }
		}

		/// <summary>
		/// The CallazaMenu extended.
		/// </summary>
		/// <value>
		/// The default value is false.
		/// If <c>true</c>, CallazaMenu is loaded.
		/// </value>
		public bool CALLAZA_p_MenuUserExtended
		{
			// CALLAZA_m_CreateMenusExtended sets this to true and CALLAZA_m_DeleteMenusExtended
			// sets it back to false. CALLAZA_m_ExistMenusExtended returns it unchanged, so the
			// extended load only runs again after an extended unload.
			get { return callaza_i_bMenuUserExtended; }
			set { callaza_i_bMenuUserExtended = value; }
		}
		public string CALLAZA_p_KodCiselnika
		{
			get { return callaza_i_sKodCiselnika; }
		}

		/// <summary>
		/// Allows you to set the group Normal and Licence.
		/// </summary>
		public override void CALLAZA_m_SetMenuInfoGroups()
		{
			// Nothing else fills these group lists, and they start empty. Until this method runs,
			// every Contains check on them in the create and delete paths is false: the normal
			// pass would create nothing and the extended pass would only look items up. A second
			// call adds the same values again, which leaves those Contains results unchanged.
			try
			{
				// An info value of Normal or Licence lets CALLAZA_m_CreateMenus build the entry
				// while the add-on is active.
				callaza_i_alInfoNormal.Add(CALLAZA_e_MenuInfo.Normal);
				callaza_i_alInfoNormal.Add(CALLAZA_e_MenuInfo.Licence);

				// Extended and LicenceExtended entries are added only by
				// CALLAZA_m_CreateMenusExtended and removed only by CALLAZA_m_DeleteMenusExtended,
				// so they can come and go without touching the normal entries.
				callaza_i_alInfoExtended.Add(CALLAZA_e_MenuInfo.Extended);
				callaza_i_alInfoExtended.Add(CALLAZA_e_MenuInfo.LicenceExtended);

                // Upgrade entries are built only by the branch of CALLAZA_m_CreateMenus taken when
                // the add-on is not active, and the extended pass skips them.
                callaza_i_alInfoUpgrade.Add(CALLAZA_e_MenuInfo.Upgrade);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Loads the CALLAZA menu.
		/// </summary>
		public override void CALLAZA_m_LoadCallazaMenu()
		{
			try
			{
				// The freeze is released in finally, so the menu bar is unfrozen even when reading
				// the XML or adding an item throws.
				this.CALLAZA_m_FreezeMenu(true);

				// The module menu is fetched again at every load and unload. The create and delete
				// helpers then use the parent as it is now, not an item kept from an earlier call.
				this.callaza_i_sboModuleMenuItem = this.CALLAZA_m_GetModuleMenu();
				// This replaces the table from any earlier load. A missing level1 table or a
				// missing language gives an empty table, and then nothing is created below.
				this.callaza_i_htMenus = this.CALLAZA_m_GetMenusDescription(this.CALLAZA_p_MenuFileName, this.CALLAZA_p_MenuSchema, CALLAZA_Lang.CALLAZA_p_MessagesLng);
                
                // if menus not exists, create menus...
				if (!this.CALLAZA_m_ExistMenus())
				{
					// Creation is skipped when at least one table entry finds its own key item
					// under the module menu. A repeated load therefore adds no second copy of the
					// add-on's items.
					this.CALLAZA_m_CreateMenus();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.CALLAZA_m_FreezeMenu(false);
			}
		}

		/// <summary>
		/// Unloads the CallazaMenu.
		/// </summary>
		public override void CALLAZA_m_UnLoadCallazaMenu()
		{
			try
			{
				this.CALLAZA_m_FreezeMenu(true);

				// Deletion uses the table filled by the last CALLAZA_m_LoadCallazaMenu. If no load
				// ran, the table is empty and nothing is removed.
				this.callaza_i_sboModuleMenuItem = this.CALLAZA_m_GetModuleMenu();
				this.CALLAZA_m_DeleteMenus();
				// After the table is cleared, CALLAZA_m_UnLoadCallazaExtendedMenu finds no entries
				// to walk and removes nothing until the next load reads the file again.
				this.callaza_i_htMenus.Clear();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				this.CALLAZA_m_FreezeMenu(false);
			}
		}

        /// <summary>
        /// Loads the CallazaMenu Extended.
        /// </summary>
        public override void CALLAZA_m_LoadCallazaExtendedMenu()
        {
            try
            {
                this.CALLAZA_m_FreezeMenu(true);

                this.callaza_i_sboModuleMenuItem = this.CALLAZA_m_GetModuleMenu();
                // Extended items are placed under parents that the normal pass made or looked up.
                // They are added only when those parents exist and the flag shows no earlier
                // extended build.
                if (this.CALLAZA_m_ExistMenus() && !CALLAZA_m_ExistMenusExtended())
                {
                    this.CALLAZA_m_CreateMenusExtended();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.CALLAZA_m_FreezeMenu(false);
            }
        }

        /// <summary>
        /// Unloads the CallazaMenu Extended.
        /// </summary>
        public override void CALLAZA_m_UnLoadCallazaExtendedMenu()
        {
            try
            {
                this.CALLAZA_m_FreezeMenu(true);

                this.callaza_i_sboModuleMenuItem = this.CALLAZA_m_GetModuleMenu();
                // Only entries whose info is in the Extended group are removed, and the flag is
                // reset afterwards, so the normal entries stay in place.
                CALLAZA_m_DeleteMenusExtended();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.CALLAZA_m_FreezeMenu(false);
            }
        }


		/// <summary>
		/// Check menu description by selected language.
		/// </summary>
		/// <param name="callaza_a_sXmlFilePath">XML File.</param>
		/// <param name="callaza_a_sXmlSchemaPath">XML Schema File.</param>
		/// <param name="callaza_a_sLng">Selected language.</param>
		/// <returns></returns>
		private Hashtable CALLAZA_m_GetMenusDescription(string callaza_a_sXmlFilePath, string callaza_a_sXmlSchemaPath, string callaza_a_sLng)
		{
			// Reads the menu XML, either clear or through the add-on's decryption when
			// CALLAZA_p_Sec is set, and validates it against the schema. It returns one entry per
			// level-1 row in the requested language, keyed by the add-on menu UID that
			// CALLAZA_m_GetMenuDescription picked.
			Hashtable htMenus = new Hashtable();
			// This is the top table of the DataSet. CALLAZA_m_GetMenuDescription reaches the
			// deeper tables through relations named after the table pairs, such as level1_level2,
			// and those come from the schema.
			string sLevel1 = "level1";
			DataSet dsMenu = null;
			ArrayList alMenu = new ArrayList();
			
			try
			{
				dsMenu = new DataSet();
				
				#region try
				try
				{
					
					// The schema is loaded before the data in both branches. The tables, columns
					// and relations read below therefore come from the schema file, not from
					// whatever the XML happens to contain.
					if (this.CALLAZA_p_AddOn.CALLAZA_p_Sec)
					{
	    					//File name encrypted
						System.IO.FileStream fsFile = new System.IO.FileStream(callaza_a_sXmlFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
						// The decrypted menu is held in memory as one string and parsed through a
						// StringReader below. The file stream is closed before parsing starts.
						string sMenu = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("A", fsFile);
						//it's necessary to close current stream
						fsFile.Close();

						dsMenu.ReadXmlSchema(callaza_a_sXmlSchemaPath);
						System.IO.StringReader srMenu = new System.IO.StringReader(sMenu);
						dsMenu.ReadXml(srMenu, XmlReadMode.Auto);
						srMenu.Close();
					}
					else
					{
						//File name is clear
						dsMenu.ReadXmlSchema(callaza_a_sXmlSchemaPath);
						dsMenu.ReadXml(callaza_a_sXmlFilePath);
					}
				}
				catch
				{
					// Any failure in this block, including a failed decrypt, a missing file or
					// data that does not fit the schema, is replaced by this one message. The
					// inner exception's details do not reach the caller.
					throw new Exception("Menu File or Schema not found: " + callaza_a_sXmlFilePath + " / " + callaza_a_sXmlSchemaPath);
				}

				// Without the level1 table, the file is reported as invalid and an empty table is
				// returned. The load then finds no menus and creates none.
				if (dsMenu.Tables.Contains(sLevel1))
				{
					string sItem = "";
					// The filter keeps only rows of the requested language, and sorting by id sets
					// the order in which they are processed. The Hashtable they are stored in does
					// not keep that order when it is enumerated later.
					DataRow[] drs = dsMenu.Tables[sLevel1].Select("lng='" + callaza_a_sLng + "'", "id");

					if (drs.Length > 0)
					{
						foreach (DataRow dr1 in drs)
						{
							// Each row produces its flat entry list, and through the out parameter
							// the key under which the list is stored.
							alMenu = CALLAZA_m_GetMenuDescription(dr1, callaza_a_sLng, out sItem);
							// Hashtable.Add throws on a repeated key. Two top-level rows that
							// produce the same key therefore end the whole load through the outer
							// catch.
							htMenus.Add(sItem, alMenu);
						}
					}
					else
					{

						// A language missing from the file is only reported, not thrown. The empty
						// table is still returned and no menus are built.
						this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox("Selected Language not found in Menu File!", 1, "", "", "");

					}
				}
				else
				{
					
					this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox("Invalid Menu File!", 1, "", "", "");
					
				}
 				
 				// The return value is fixed before finally disposes the DataSet. The lists hold
 				// the field values read from the rows, not the rows themselves.
 				return htMenus;
			}
				#endregion
				
				#region catch
			catch (Exception ex)
			{
				throw ex;
			}
				#endregion
				
				#region finally
			finally
			{
				if (dsMenu != null) dsMenu.Dispose();
			}
				#endregion
		}
		

		/// <summary>
		/// Transfers menu description from XML File to ArrayList.
		/// </summary>
		/// <param name="dr1">The DataRow.</param>
		/// <param name="callaza_a_sLng">The Language.</param>
		/// <param name="callaza_a_sMainMenu">The Main Menu.</param>
		/// <returns></returns>
		private ArrayList CALLAZA_m_GetMenuDescription(DataRow dr1, string callaza_a_sLng, out string callaza_a_sMainMenu)
		{
			// Each entry takes exactly ten slots in this order: level as text, STRING or POPUP,
			// item UID, txt, info enum, img, beforeitem, modul, submodul and demo. Every reader
			// steps through the list by 10 and uses offsets i+1 to i+9, so adding or reordering a
			// field means changing all of them.
			ArrayList alMenu = new ArrayList();
			// The key stays empty until the first item, in depth-first order, whose UID starts
			// with the add-on prefix and code. If no item matches, the list is stored under the
			// empty string.
			callaza_a_sMainMenu = "";

			#region Header
			// iPoc holds the level that the next child loop gives to its rows. It is raised before
			// each child loop and lowered after it, so siblings visited after a deeper subtree get
			// their own level back.
			int iPoc = 1;

			int iLevel;
			string sLevel1 = "level1";
			string sLevel2 = "level2";
			string sLevel3 = "level3";
			string sLevel4 = "level4";
			string sLevel5 = "level5";
			string sLevel6 = "level6";
			string sItem = "";
			#endregion

			try
			{
				#region Level 1
				// Example trace: a top row A with children B (no children) and C (one child D)
				// gives entries at offsets 0, 10, 20 and 30. Their levels are 1, 2, 2 and 3, and
				// their types are POPUP, STRING, POPUP and STRING.
				iLevel = iPoc;
				alMenu.Add(iLevel.ToString());

				// The placeholder is replaced once the child rows are known. At that moment only
				// the entry just added can still hold it at this level, because every earlier
				// sibling was already resolved.
				alMenu.Add("par"); // STRING or POPUP - default STRING

				// Values are read by column ordinal through ItemArray. If the schema lacks a
				// column, Columns[...] returns null and reading Ordinal throws, which ends the
				// load.
				sItem = dr1.ItemArray.GetValue(dr1.Table.Columns["item"].Ordinal).ToString();
				// Only the first matching UID is kept, because every later match sees a non-empty
				// value and leaves it as it is.
				callaza_a_sMainMenu = ((callaza_a_sMainMenu == "") && (sItem.StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))) ? sItem : callaza_a_sMainMenu;
				alMenu.Add(sItem);

				alMenu.Add(dr1.ItemArray.GetValue(dr1.Table.Columns["txt"].Ordinal));

				// Only the first character of info decides the menu group. An empty info value has
				// no first character and throws.
				alMenu.Add(CALLAZA_m_ConvertStringToMenuInfo(dr1.ItemArray.GetValue(dr1.Table.Columns["info"].Ordinal).ToString()));
				
				alMenu.Add(dr1.ItemArray.GetValue(dr1.Table.Columns["img"].Ordinal));

				alMenu.Add(dr1.ItemArray.GetValue(dr1.Table.Columns["beforeitem"].Ordinal));

				// Licencing
				alMenu.Add(dr1.ItemArray.GetValue(dr1.Table.Columns["modul"].Ordinal));
				alMenu.Add(dr1.ItemArray.GetValue(dr1.Table.Columns["submodul"].Ordinal));

				// Demo
				alMenu.Add(dr1.ItemArray.GetValue(dr1.Table.Columns["demo"].Ordinal));
				#endregion

				// Child rows come through the DataSet relation named after the two tables, which
				// the schema must define. Every deeper level uses the same naming.
				DataRow[] drs = dr1.GetChildRows(sLevel1 + "_" + sLevel2);

				#region Level 1 - exists Level 2
				// With no child rows the entry becomes a STRING item, and with child rows it
				// becomes a POPUP. The scan covers the whole list but changes only entries of this
				// level that are still marked par.
				if (drs.Length == 0)
				{
					for (int i = 0; i < alMenu.Count; i += 10)
					{
						if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
						{
							alMenu[i+1] = "STRING";
						}
					}
				}
				else
				{
					for (int i = 0; i < alMenu.Count; i += 10)
					{
						if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
						{
							alMenu[i+1] = "POPUP";
						}
					}
				}
				#endregion

				#region Level 2
				iPoc = iLevel + 1;
				foreach (DataRow dr2 in drs)
				{
					// Each sibling takes its level from iPoc, because iLevel may still hold a
					// deeper level left over from the previous sibling's subtree.
					iLevel = iPoc;
					alMenu.Add(iLevel.ToString());

					alMenu.Add("par"); // STRING or POPUP - default STRING

					sItem = dr2.ItemArray.GetValue(dr2.Table.Columns["item"].Ordinal).ToString();
					callaza_a_sMainMenu = ((callaza_a_sMainMenu == "") && (sItem.StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))) ? sItem : callaza_a_sMainMenu;
					alMenu.Add(sItem);

					alMenu.Add(dr2.ItemArray.GetValue(dr2.Table.Columns["txt"].Ordinal));

					alMenu.Add(CALLAZA_m_ConvertStringToMenuInfo(dr2.ItemArray.GetValue(dr2.Table.Columns["info"].Ordinal).ToString()));
					
					alMenu.Add(dr2.ItemArray.GetValue(dr2.Table.Columns["img"].Ordinal));

					alMenu.Add(dr2.ItemArray.GetValue(dr2.Table.Columns["beforeitem"].Ordinal));

					// Licencing
					alMenu.Add(dr2.ItemArray.GetValue(dr2.Table.Columns["modul"].Ordinal));
					alMenu.Add(dr2.ItemArray.GetValue(dr2.Table.Columns["submodul"].Ordinal));

					// Demo
					alMenu.Add(dr2.ItemArray.GetValue(dr2.Table.Columns["demo"].Ordinal));

					// Levels 2 to 5 repeat the level-1 steps with the next relation in the chain.
					// Only the relation names and loop variables change.
					DataRow[] dr3s = dr2.GetChildRows(sLevel2 + "_" + sLevel3);

					#region Level 2 - exists Level 3
					if (dr3s.Length == 0)
					{
						for (int i = 0; i < alMenu.Count; i += 10)
						{
							if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
							{
								alMenu[i+1] = "STRING";
							}
						}
					}
					else
					{
						for (int i = 0; i < alMenu.Count; i += 10)
						{
							if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
							{
								alMenu[i+1] = "POPUP";
							}
						}
					}
					#endregion

					#region Level 3
					iPoc = iLevel + 1;
					foreach (DataRow dr3 in dr3s)
					{
						iLevel = iPoc;
						alMenu.Add(iLevel.ToString());

						alMenu.Add("par"); // STRING or POPUP - default STRING

						sItem = dr3.ItemArray.GetValue(dr3.Table.Columns["item"].Ordinal).ToString();
						callaza_a_sMainMenu = ((callaza_a_sMainMenu == "") && (sItem.StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))) ? sItem : callaza_a_sMainMenu;
						alMenu.Add(sItem);

						alMenu.Add(dr3.ItemArray.GetValue(dr3.Table.Columns["txt"].Ordinal));

						alMenu.Add(CALLAZA_m_ConvertStringToMenuInfo(dr3.ItemArray.GetValue(dr3.Table.Columns["info"].Ordinal).ToString()));
					
						alMenu.Add(dr3.ItemArray.GetValue(dr3.Table.Columns["img"].Ordinal));

						alMenu.Add(dr3.ItemArray.GetValue(dr3.Table.Columns["beforeitem"].Ordinal));

						// Licencing
						alMenu.Add(dr3.ItemArray.GetValue(dr3.Table.Columns["modul"].Ordinal));
						alMenu.Add(dr3.ItemArray.GetValue(dr3.Table.Columns["submodul"].Ordinal));

						// Demo
						alMenu.Add(dr3.ItemArray.GetValue(dr3.Table.Columns["demo"].Ordinal));						

						DataRow[] dr4s = dr3.GetChildRows(sLevel3 + "_" + sLevel4);

						#region Level 3 - exists Level 4
						if (dr4s.Length == 0)
						{
							for (int i = 0; i < alMenu.Count; i += 10)
							{
								if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
								{
									alMenu[i+1] = "STRING";
								}
							}
						}
						else
						{
							for (int i = 0; i < alMenu.Count; i += 10)
							{
								if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
								{
									alMenu[i+1] = "POPUP";
								}
							}
						}
						#endregion

						#region Level 4
						iPoc = iLevel + 1;
						foreach (DataRow dr4 in dr4s)
						{
							iLevel = iPoc;
							alMenu.Add(iLevel.ToString());

							alMenu.Add("par"); // STRING or POPUP - default STRING

							sItem = dr4.ItemArray.GetValue(dr4.Table.Columns["item"].Ordinal).ToString();
							callaza_a_sMainMenu = ((callaza_a_sMainMenu == "") && (sItem.StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))) ? sItem : callaza_a_sMainMenu;
							alMenu.Add(sItem);

							alMenu.Add(dr4.ItemArray.GetValue(dr4.Table.Columns["txt"].Ordinal));

							alMenu.Add(CALLAZA_m_ConvertStringToMenuInfo(dr4.ItemArray.GetValue(dr4.Table.Columns["info"].Ordinal).ToString()));
					
							alMenu.Add(dr4.ItemArray.GetValue(dr4.Table.Columns["img"].Ordinal));

							alMenu.Add(dr4.ItemArray.GetValue(dr4.Table.Columns["beforeitem"].Ordinal));

							// Licencing
							alMenu.Add(dr4.ItemArray.GetValue(dr4.Table.Columns["modul"].Ordinal));
							alMenu.Add(dr4.ItemArray.GetValue(dr4.Table.Columns["submodul"].Ordinal));

							// Demo
							alMenu.Add(dr4.ItemArray.GetValue(dr4.Table.Columns["demo"].Ordinal));

							// The same placeholder resolution runs for level 4, using the
							// level4_level5 relation.
							DataRow[] dr5s = dr4.GetChildRows(sLevel4 + "_" + sLevel5);

							if (dr5s.Length == 0)
							{
								for (int i = 0; i < alMenu.Count; i += 10)
								{
									if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
									{
										alMenu[i+1] = "STRING";
									}
								}
							}
							else
							{
								for (int i = 0; i < alMenu.Count; i += 10)
								{
									if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
									{
										alMenu[i+1] = "POPUP";
									}
								}
							}

							#region Level 5
							iPoc = iLevel + 1;
							foreach (DataRow dr5 in dr5s)
							{
								iLevel = iPoc;
								alMenu.Add(iLevel.ToString());

								alMenu.Add("par"); // STRING or POPUP - default STRING

								sItem = dr5.ItemArray.GetValue(dr5.Table.Columns["item"].Ordinal).ToString();
								callaza_a_sMainMenu = ((callaza_a_sMainMenu == "") && (sItem.StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))) ? sItem : callaza_a_sMainMenu;
								alMenu.Add(sItem);

								alMenu.Add(dr5.ItemArray.GetValue(dr5.Table.Columns["txt"].Ordinal));

								alMenu.Add(CALLAZA_m_ConvertStringToMenuInfo(dr5.ItemArray.GetValue(dr5.Table.Columns["info"].Ordinal).ToString()));
					
								alMenu.Add(dr5.ItemArray.GetValue(dr5.Table.Columns["img"].Ordinal));

								alMenu.Add(dr5.ItemArray.GetValue(dr5.Table.Columns["beforeitem"].Ordinal));

								// Licencing
								alMenu.Add(dr5.ItemArray.GetValue(dr5.Table.Columns["modul"].Ordinal));
								alMenu.Add(dr5.ItemArray.GetValue(dr5.Table.Columns["submodul"].Ordinal));

								// Demo
								alMenu.Add(dr5.ItemArray.GetValue(dr5.Table.Columns["demo"].Ordinal));

								// The last relation read is level5_level6. Rows of a seventh table
								// are never visited.
								DataRow[] dr6s = dr5.GetChildRows(sLevel5 + "_" + sLevel6);

								if (dr6s.Length == 0)
								{
									for (int i = 0; i < alMenu.Count; i += 10)
									{
										if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
										{
											alMenu[i+1] = "STRING";
										}
									}
								}
								else
								{
									for (int i = 0; i < alMenu.Count; i += 10)
									{
										if (alMenu[i].ToString() == iLevel.ToString() & alMenu[i+1].ToString() == "par")
										{
											alMenu[i+1] = "POPUP";
										}
									}
								}

								#region Level 6
								iPoc = iLevel + 1;
								foreach (DataRow dr6 in dr6s)
								{
									iLevel = iPoc;
									alMenu.Add(iLevel.ToString());

									// Level-6 rows are never checked for children, so the flat
									// list is never deeper than six levels, whatever the file
									// holds.
									alMenu.Add("STRING"); // STRING or POPUP - On Level 6 it's always STRING

									sItem = dr6.ItemArray.GetValue(dr6.Table.Columns["item"].Ordinal).ToString();
									callaza_a_sMainMenu = ((callaza_a_sMainMenu == "") && (sItem.StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))) ? sItem : callaza_a_sMainMenu;
									alMenu.Add(sItem);

									alMenu.Add(dr6.ItemArray.GetValue(dr6.Table.Columns["txt"].Ordinal));

									alMenu.Add(CALLAZA_m_ConvertStringToMenuInfo(dr6.ItemArray.GetValue(dr6.Table.Columns["info"].Ordinal).ToString()));
					
									alMenu.Add(dr6.ItemArray.GetValue(dr6.Table.Columns["img"].Ordinal));

									alMenu.Add(dr6.ItemArray.GetValue(dr6.Table.Columns["beforeitem"].Ordinal));

									// Licencing
									alMenu.Add(dr6.ItemArray.GetValue(dr6.Table.Columns["modul"].Ordinal));
									alMenu.Add(dr6.ItemArray.GetValue(dr6.Table.Columns["submodul"].Ordinal));

									// Demo
									alMenu.Add(dr6.ItemArray.GetValue(dr6.Table.Columns["demo"].Ordinal));
								}
								#endregion
								// This restores iPoc to 5, so the next level-5 sibling is numbered
								// 5 again. The decrements that follow do the same for levels 4
								// down to 1.
								iPoc--;
							}
							#endregion
							iPoc--;
						}
						#endregion
						iPoc--;
					}
					#endregion
					iPoc--;
				}
				#endregion
				iPoc--;
			}
			catch (Exception ex)
			{
				throw ex;
			}

			// The list holds the whole subtree of one top-level row in depth-first order, each
			// parent before its children. The create methods rely on that order to have each
			// level's parent item in hand.
			return alMenu;
		}


		/// <summary>
		/// Converts the String value to MenuInfo.
		/// </summary>
		/// <param name="callaza_a_sString">The value whose first character is the menu info code.</param>
		/// <returns></returns>
		private CALLAZA_e_MenuInfo CALLAZA_m_ConvertStringToMenuInfo(string callaza_a_sString)
		{
			// The character is cast straight to the enum, so the enum's values are the character
			// codes used in the file. A character with no matching member still gives an enum
			// value; it lies in no group list, so the entry is never created.
			return (CALLAZA_e_MenuInfo)callaza_a_sString.ToCharArray()[0];
		}

		/// <summary>
		/// Check existing Callaza menus.
		/// </summary>
		/// <returns></returns>
		private bool CALLAZA_m_ExistMenus()
		{
			bool bExists = false;
			bool ex;
			int iExists = 0;

			#region try
			// Any exception while walking the menus is swallowed and the count so far decides. A
			// failure therefore reads as menus not present, and creation follows.
			try
			{
				foreach (DictionaryEntry callaza_a_deMenu in this.callaza_i_htMenus)
				{
					ex = this.CALLAZA_m_ExistSelectedChilds(this.callaza_i_sboModuleMenuItem, callaza_a_deMenu);

					if (ex)
						iExists++;
				}
			}
			#endregion
			#region catch
			catch
			{ }
			#endregion

			// True as soon as one entry was found. The count itself is not used further.
			bExists = (iExists > 0); 
			
			return bExists;
		}

		/// <summary>
		/// Check existing Callaza menus Extended.
		/// </summary>
		/// <returns></returns>
		private bool CALLAZA_m_ExistMenusExtended()
		{
			return this.CALLAZA_p_MenuUserExtended;
		}

		/// <summary>
		/// Check existing Callaza child menus.
		/// </summary>
		/// <param name="callaza_a_sboParentMenuItem">Parent menu.</param>
		/// <param name="callaza_a_deMenu">Hashtable include key and value of Menu.</param>
		/// <returns></returns>
		private bool CALLAZA_m_ExistSelectedChilds(MenuItem callaza_a_sboParentMenuItem, DictionaryEntry callaza_a_deMenu)
		{
			// The parent's direct submenus are checked first. POPUP items that match but are not
			// the key are remembered and searched recursively after the loop.
			bool bExists = false;
			string sUID = callaza_a_deMenu.Key.ToString();
			ArrayList alUIDs = (ArrayList)callaza_a_deMenu.Value;

			ArrayList callaza_i_alPopupSubmenus = new ArrayList();

			#region try
			try
			{
				string sUIDP = callaza_a_sboParentMenuItem.UID;

				foreach (MenuItem sboMenuItem in callaza_a_sboParentMenuItem.SubMenus)
				{
					string sUID1 = sboMenuItem.UID;

					// A submenu is considered only if its UID appears anywhere in the entry's flat
					// list. That list also holds levels, types and texts, and Contains compares
					// against all of them.
					if (alUIDs.Contains(sUID1))
					{
						// A match whose UID begins with the entry's key counts as the add-on's own
						// item and ends the search. Other matches are standard items the add-on
						// reuses, and only POPUP ones are searched further.
						if (sboMenuItem.UID.IndexOf(sUID, 0) == 0)
						{
							return true;
						}

						if (sboMenuItem.Type == BoMenuType.mt_POPUP)
						{
							callaza_i_alPopupSubmenus.Add(sboMenuItem);
						}
					}
				}

				// The recursion starts only after the loop over SubMenus has finished.
				foreach (MenuItem sboMenuItem in callaza_i_alPopupSubmenus)
				{
					if (this.CALLAZA_m_ExistSelectedChilds(sboMenuItem, callaza_a_deMenu))
						return true;
				}

			}
			#endregion
			#region catch
			catch (Exception ex)
			{
				throw ex;
			}
			#endregion
			
			return bExists;
		}

		/// <summary>
		/// Deletes the Callaza menus.
		/// </summary>
		private void CALLAZA_m_DeleteMenus()
		{
			try
			{
				// Each table entry is removed from the module menu starting from its key item.
				// Reused standard items above the key item stay in place.
				foreach (DictionaryEntry callaza_a_deMenu in this.callaza_i_htMenus)
				{
					this.CALLAZA_m_DeleteSelectedChilds(this.callaza_i_sboModuleMenuItem, callaza_a_deMenu);
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

        /// <summary>
		/// Deletes the Callaza menus Extended.
		/// </summary>
		private void CALLAZA_m_DeleteMenusExtended()
		{
			try
			{
				foreach (DictionaryEntry callaza_a_deMenu in this.callaza_i_htMenus)
				{
					// Passing the Extended group picks out the Extended and LicenceExtended
					// entries of each table entry.
					this.CALLAZA_m_DeleteSelectedMenu(this.callaza_i_sboModuleMenuItem, callaza_a_deMenu, callaza_i_alInfoExtended);
				}
				this.CALLAZA_p_MenuUserExtended = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Deletes the menu tree.
		/// </summary>
		/// <param name="callaza_a_sboParentMenuItem">The parent menu.</param>
		/// <param name="callaza_a_sboMenuItem">The menu.</param>
		private void CALLAZA_m_DeleteMenuTree(MenuItem callaza_a_sboParentMenuItem, MenuItem callaza_a_sboMenuItem)
		{
			// If reading SubMenus throws, the item is treated as having no submenus and is removed
			// directly.
			Menus sboMenus = null;

			try
			{
				sboMenus = callaza_a_sboMenuItem.SubMenus; 
			}
			catch
			{}

			if (sboMenus != null)
			{
				// Children are removed from the last index down, so a removal does not shift
				// indexes still to be visited. Each child's own subtree is removed before the
				// child itself.
				for (int index = sboMenus.Count - 1; index > -1; index--)
				{
					MenuItem sboMenu = sboMenus.Item(index);
					CALLAZA_m_DeleteMenuTree(callaza_a_sboMenuItem, sboMenu);
				}
				callaza_a_sboParentMenuItem.SubMenus.Remove(callaza_a_sboMenuItem);
			}
			else
                callaza_a_sboParentMenuItem.SubMenus.Remove(callaza_a_sboMenuItem);
		}

		/// <summary>
		/// Deletes selected Callaza menu by informations or property Disabled. 
		/// </summary>
		/// <param name="callaza_a_sboParentMenuItem">The parent menu.</param>
		/// <param name="callaza_a_deMenu">The menus hashtable.</param>
		/// <param name="callaza_a_alInfo">The arraylist of informations.</param>
		private void CALLAZA_m_DeleteSelectedMenu(MenuItem callaza_a_sboParentMenuItem, DictionaryEntry callaza_a_deMenu, ArrayList callaza_a_alInfo)
		{
			// The UIDs of entries whose info is in the given group are collected first. Matching
			// items are then removed at most two levels below the key item.
			CALLAZA_e_MenuInfo callaza_e_MenuInfo;
			ArrayList alMenu = new ArrayList();
			ArrayList alMenuSelected = new ArrayList();

			string sUID = callaza_a_deMenu.Key.ToString();
			alMenu = (ArrayList)callaza_a_deMenu.Value;

			// Slot i+4 holds the info enum and slot i+2 holds the UID, as laid out by
			// CALLAZA_m_GetMenuDescription.
			for (int i = 0; i < alMenu.Count; i += 10)
			{
				callaza_e_MenuInfo = (CALLAZA_e_MenuInfo)alMenu[i+4];
				
				if (callaza_a_alInfo.Contains(callaza_e_MenuInfo))
				{
					alMenuSelected.Add(alMenu[i+2]);
				}
			}

			// When no entry is in the group, the key item is not even looked up.
			if (alMenuSelected.Count > 0)
			{
				// The key item is looked up by the table key directly under the given parent.
				// Callers pass the module menu as that parent.
				MenuItem sboMenuItem = callaza_a_sboParentMenuItem.SubMenus.Item(sUID);
				Menus sboSubmenus = sboMenuItem.SubMenus;

				if (sboSubmenus != null)
				{
					// Walking backward keeps indexes valid while selected items are removed.
					for (int index = sboSubmenus.Count - 1; index > -1; index--)
					{
						MenuItem sboSubmenuItem = sboSubmenus.Item(index);

						if (alMenuSelected.Contains(sboSubmenuItem.UID))
						{
							// A selected POPUP is removed with its whole subtree. A selected
							// STRING item is removed by UID with RemoveEx.
							if (sboSubmenuItem.Type == BoMenuType.mt_POPUP)
							{
								this.CALLAZA_m_DeleteMenuTree(sboMenuItem, sboSubmenuItem);
							}
							else
							{
								sboMenuItem.SubMenus.RemoveEx(sboSubmenuItem.UID);
							}
						}
						else
						{
							// Children that are not selected are searched one level further for
							// selected items.
							this.CALLAZA_m_DeleteSelectedSubmenu(sboMenuItem, sboSubmenuItem, alMenuSelected);
						}
					}
				}
				else
				{
					// When the key item has no submenus, the key item itself is removed if it is
					// selected.
					if (alMenuSelected.Contains(sboMenuItem.UID))
					{
						callaza_a_sboParentMenuItem.SubMenus.Remove(sboMenuItem);
					}
				}
			}
		}

		/// <summary>
		/// Deletes selected Callaza submenu by MenuSelected arraylist.
		/// </summary>
		/// <param name="callaza_a_sboParentMenuItem">The parent Callaza menu.</param>
		/// <param name="callaza_a_sboMenuItem">The selected Callaza menu.</param>
		/// <param name="callaza_a_alMenuSelected">The selected Callaza arraylist.</param>
		private void CALLAZA_m_DeleteSelectedSubmenu(MenuItem callaza_a_sboParentMenuItem, MenuItem callaza_a_sboMenuItem, ArrayList callaza_a_alMenuSelected)
		{
			// Only direct children are examined and the method does not call itself. The search
			// started in CALLAZA_m_DeleteSelectedMenu therefore reaches two levels below the key
			// item.
			Menus sboSubmenus = callaza_a_sboMenuItem.SubMenus; 

			if (sboSubmenus != null)
			{
				for (int index = sboSubmenus.Count - 1; index > -1; index--)
				{
					MenuItem sboSubmenuItem = sboSubmenus.Item(index);

					if (callaza_a_alMenuSelected.Contains(sboSubmenuItem.UID))
					{
						if (sboSubmenuItem.Type == BoMenuType.mt_POPUP)
						{
							this.CALLAZA_m_DeleteMenuTree(callaza_a_sboMenuItem, sboSubmenuItem);
						}
						else
						{
							callaza_a_sboMenuItem.SubMenus.RemoveEx(sboSubmenuItem.UID);
						}
					}
				}
			}
		else
		{
			// With no submenus, the item itself is removed from its parent if it is selected.
			if (callaza_a_alMenuSelected.Contains(callaza_a_sboMenuItem.UID))
			{
				callaza_a_sboParentMenuItem.SubMenus.Remove(callaza_a_sboMenuItem);
			}
		}
		}

		/// <summary>
		/// Deletes selected Callaza child menu.
		/// </summary>
		/// <param name="callaza_a_sboParentMenuItem">The parent menu.</param>
		/// <param name="callaza_a_deMenu">The DictionaryEntry callaza_a_deMenu.Key - UID menu, callaza_a_deMenu.Value - Childs.</param>
		private void CALLAZA_m_DeleteSelectedChilds(MenuItem callaza_a_sboParentMenuItem, DictionaryEntry callaza_a_deMenu)
		{
			string sUID = callaza_a_deMenu.Key.ToString();
			ArrayList alUIDs = (ArrayList)callaza_a_deMenu.Value;

			ArrayList callaza_i_alPopupSubmenus = new ArrayList();

			#region try
			try
			{
				string sUIDP = callaza_a_sboParentMenuItem.UID;
                // The count check skips the scan for a parent that has no submenus. The recursion
                // over remembered POPUPs still runs afterwards, on an empty list.
                if (callaza_a_sboParentMenuItem.SubMenus.Count>0)
                {
					foreach (MenuItem sboMenuItem in callaza_a_sboParentMenuItem.SubMenus)
					{
					string sUID1 = sboMenuItem.UID;

					// Matching works as in CALLAZA_m_ExistSelectedChilds. An item whose UID begins
					// with the key is removed with its whole subtree; other listed POPUP items are
					// searched after this loop.
					if (alUIDs.Contains(sUID1))
					{
						if (sboMenuItem.UID.IndexOf(sUID, 0) == 0)
						{
							this.CALLAZA_m_DeleteMenuTree(callaza_a_sboParentMenuItem, sboMenuItem);
						}

						else if (sboMenuItem.Type == BoMenuType.mt_POPUP)
						{
							callaza_i_alPopupSubmenus.Add(sboMenuItem);
						}
					}
				   }
                }
				// Recursion into the remembered POPUPs happens once the direct children have been
				// handled.
				foreach (MenuItem sboMenuItem in callaza_i_alPopupSubmenus)
				{
					this.CALLAZA_m_DeleteSelectedChilds(sboMenuItem, callaza_a_deMenu);
				}

			}
			#endregion
			#region catch
			catch (Exception ex)
			{
				throw ex;
			}
			#endregion

		}

		/// <summary>
		/// Creates the Callaza menus.
		/// </summary>
		private void CALLAZA_m_CreateMenus()
		{
			try
			{
				#region Definition variables
				// One variable per level holds the last item created or found at that level. A
				// deeper entry is added under the variable one level up, which works because each
				// list is in depth-first order.
				MenuItem sboMenuItem1 = null;
				MenuItem sboMenuItem2 = null;
				MenuItem sboMenuItem3 = null;
				MenuItem sboMenuItem4 = null;
				MenuItem sboMenuItem5 = null;
				MenuItem sboMenuItem6 = null;

				ArrayList alMenu = new ArrayList();
				int iMenu = 0;
				string sTxtMenu = "";
				bool bIsPermitted = true;
				CALLAZA_e_MenuInfo callaza_e_MenuInfo;
				#endregion

				#region Normal Create Menu
				foreach (DictionaryEntry callaza_a_deMenu in this.callaza_i_htMenus)
				{
					alMenu = (ArrayList)callaza_a_deMenu.Value;

					// An active add-on gets its Normal and Licence entries. Otherwise the branch
					// below builds only the Upgrade entries and the parents they need.
					if (this.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive)
					// normal menus
					{
						for (int i = 0; i < alMenu.Count; i += 10)
						{

							callaza_e_MenuInfo = (CALLAZA_e_MenuInfo)alMenu[i+4];

							#region Normal Licence
							// Extended, LicenceExtended and Upgrade entries are skipped here.
							// Extended ones are added later by CALLAZA_m_CreateMenusExtended.
							if (this.callaza_i_alInfoNormal.Contains(callaza_e_MenuInfo))
							{
								// name of module -> disabled submenus or the Licence
								bIsPermitted = this.CALLAZA_m_IsPermittedMenuItem(ref alMenu, i);

								// The level slot, stored as text, picks which parent variable the
								// new item goes under and which variable receives it.
								switch (alMenu[i].ToString())
								{
									case "1":
										if (bIsPermitted)
										{
											// The add-on's own items, whose UID starts with the
											// prefix and code, are always added. Any other UID is
											// added only when no item with it exists under the
											// parent yet; otherwise the existing item is looked up
											// so that children can attach to it.
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode) ||
												!this.callaza_i_sboModuleMenuItem.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												// An empty beforeitem appends the item at the end.
												// Otherwise the position is one past the index of
												// the sibling with that UID. Example: a beforeitem
												// naming the sibling at index 3 gives position 4.
												iMenu = (alMenu[i+6].ToString() == "") ? this.callaza_i_sboModuleMenuItem.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(this.callaza_i_sboModuleMenuItem, alMenu[i+6].ToString());
												// A beforeitem that names no existing sibling gives
												// -1, and the item is then appended at the end.
												iMenu = (iMenu < 0) ? this.callaza_i_sboModuleMenuItem.SubMenus.Count : iMenu;
												// Slot 3 is the text and slot 9 the demo flag, which
												// may add a demo marker to the text.
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												// The type resolved in CALLAZA_m_GetMenuDescription
												// decides whether a POPUP or a STRING item is
												// created.
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);

												// The image is set only when slot 5 names a file
												// that exists.
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem1, alMenu, i);
											}
											else
											{
												// A standard item with this UID already exists, so
												// it is reused as the parent for the deeper entries
												// instead of being added twice.
												sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										break;

									case "2":
										if (bIsPermitted)
										{
											// Levels 2 to 5 repeat the level-1 steps with the
											// variable one level up as parent. If that variable
											// was never set, the call on it throws and ends the
											// whole creation through the outer catch.
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode) ||
												!sboMenuItem1.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
												sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
											else
												sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);

												this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, i);
											}
											else
											{
												sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										break;

									case "3":
										if (bIsPermitted)
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode) ||
												!sboMenuItem2.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem2.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem2, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem2.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem3, alMenu, i);
											}
											else
											{
												sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										break;

									case "4":
										if (bIsPermitted)
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode) ||
												!sboMenuItem3.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem3.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem3, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem3.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem4, alMenu, i);
											}
											else
											{
												sboMenuItem4 = sboMenuItem3.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										break;

									case "5":
										if (bIsPermitted)
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode) ||
												!sboMenuItem4.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem4.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem4, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem4.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem5, alMenu, i);
											}
											else
											{
												sboMenuItem5 = sboMenuItem4.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										break;

									case "6":
										if (bIsPermitted)
										{
											// Level 6 does no lookup of existing items, so every
											// permitted level-6 entry is added.
											iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem5.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem5, alMenu[i+6].ToString());
											iMenu = (iMenu < 0) ? sboMenuItem5.SubMenus.Count : iMenu;
											sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
											if (alMenu[i+1].ToString() == "POPUP")
												sboMenuItem6 = sboMenuItem5.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
											else
												sboMenuItem6 = sboMenuItem5.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);

											this.CALLAZA_m_SetMenuItemImage(sboMenuItem6, alMenu, i);
										}
										break;
								}
							}
							#endregion
						}
					}
					else
					// upgrade version
					{
						// iLength is the width passed to CALLAZA_m_GetMenuStructure for each
						// number part of its keys. The key parsing below relies on the same width.
						int iLength = 3;
						Hashtable htMenuNew = new Hashtable();
						Hashtable htMenuOld = new Hashtable();

						// Nothing is created unless at least one entry of this table is in the
						// Upgrade group.
						if (this.CALLAZA_m_GetMenuStructure(ref htMenuNew, ref htMenuOld, alMenu, 10, iLength, this.callaza_i_alInfoUpgrade))
						{
							string sI;
							int iL1, iL2, iL3, iL4;

							for (int i = 0; i < alMenu.Count; i += 10)
							{

								callaza_e_MenuInfo = (CALLAZA_e_MenuInfo)alMenu[i+4];

								switch (alMenu[i].ToString())
								{
									// Top-level items are handled whatever their group: the
									// add-on's own are added, and others are looked up.
									case "1":
										if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))
										{
											iMenu = (alMenu[i+6].ToString() == "") ? this.callaza_i_sboModuleMenuItem.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(this.callaza_i_sboModuleMenuItem, alMenu[i+6].ToString());
											iMenu = (iMenu < 0) ? this.callaza_i_sboModuleMenuItem.SubMenus.Count : iMenu;
											sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
											if (alMenu[i+1].ToString() == "POPUP")
												sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
											else
												sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);

											this.CALLAZA_m_SetMenuItemImage(sboMenuItem1, alMenu, i);
										}
										else
										{
											sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Item(alMenu[i+2].ToString());
										}
										break;

									case "2":
										// An entry outside the Upgrade group is not shown. The
										// level variables from this level down are cleared and
										// continue moves to the next entry, so a later Upgrade
										// descendant knows its parents still have to be made.
										if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);

												this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, i);
											}
											else
											{
												sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else
										{
											sboMenuItem6 = null;
											sboMenuItem5 = null;
											sboMenuItem4 = null;
											sboMenuItem3 = null;
											sboMenuItem2 = null;
											continue;
										}
										break;

									case "3":
										if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))
											{
												// A null level-2 variable means the parent was
												// skipped. The number part after the level digit in
												// this entry's key is joined with "2" and
												// CALLAZA_m_DoplnNaPocetZnakov(1, iLength), and
												// htMenuNew maps that key to the parent's offset.
												// The parent is then added or looked up before this
												// entry is placed under it.
												if (sboMenuItem2 == null && htMenuOld.ContainsKey(i))
												{
													sI = htMenuOld[i].ToString();
													// Substring(iLength+1, iLength) takes the iLength
													// characters after the first number part and the
													// level digit, which assumes the first number part
													// is exactly iLength characters long.
													sI = sI.Substring(iLength+1, iLength) + "2" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
													// The stored offset is parsed back to an int. A key
													// that is not in htMenuNew makes the indexer return
													// null, and ToString then throws.
													iL1 = int.Parse(htMenuNew[sI].ToString());
												// The rebuilt parent is added when its UID starts
												// with the namespace prefix alone, without the
												// add-on code. Otherwise it is looked up as an
												// existing item.
												if (alMenu[iL1+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
												{
													iMenu = (alMenu[iL1+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[iL1+6].ToString());
													iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
													sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL1+2].ToString() , alMenu[iL1+3].ToString(), alMenu[iL1+9].ToString());
						
													if (alMenu[iL1+1].ToString() == "POPUP")
													sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
													this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, iL1);
												}
												else
												{
													sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[iL1+2].ToString());
												}
												}
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem2.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem2, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem2.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
												sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
											else
												sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem3, alMenu, i);
											}
											else
											{
												sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else
										{
											sboMenuItem6 = null;
											sboMenuItem5 = null;
											sboMenuItem4 = null;
											sboMenuItem3 = null;
											continue;
										}
										break;

									case "4":
										if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))
											{
												// Level 4 may have to rebuild two missing ancestors.
												// Their offsets are found from the nearest one
												// upward, and they are created from the top down, so
												// each exists before its child is added.
												if (sboMenuItem3 == null && htMenuOld.ContainsKey(i))
												{
													sI = htMenuOld[i].ToString();
													sI = sI.Substring(iLength+1, iLength) + "3" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
													iL1 = int.Parse(htMenuNew[sI].ToString());
													if (sboMenuItem2 == null && htMenuOld.ContainsKey(iL1))
													{
														sI = htMenuOld[iL1].ToString();
														sI = sI.Substring(iLength+1, iLength) + "2" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
														iL2 = int.Parse(htMenuNew[sI].ToString());
														if (alMenu[iL2+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
														{
															iMenu = (alMenu[iL2+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[iL2+6].ToString());
															iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
															sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL2+2].ToString() , alMenu[iL2+3].ToString(), alMenu[iL2+9].ToString());
						
															if (alMenu[iL2+1].ToString() == "POPUP")
															sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL2+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
														else
															sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL2+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
															this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, iL2);
														}
														else
														{
															sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[iL2+2].ToString());
														}
													}
													if (alMenu[iL1+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
													{
														iMenu = (alMenu[iL1+6].ToString() == "") ? sboMenuItem2.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem2, alMenu[iL1+6].ToString());
														iMenu = (iMenu < 0) ? sboMenuItem2.SubMenus.Count : iMenu;
														sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL1+2].ToString() , alMenu[iL1+3].ToString(), alMenu[iL1+9].ToString());
						
														if (alMenu[iL1+1].ToString() == "POPUP")
															sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
														else
															sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
														this.CALLAZA_m_SetMenuItemImage(sboMenuItem3, alMenu, iL1);
													}
													else
													{
														sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[iL1+2].ToString());
													}
												}
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem3.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem3, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem3.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem4, alMenu, i);
											}
											else
											{
												sboMenuItem4 = sboMenuItem3.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else
										{
											sboMenuItem6 = null;
											sboMenuItem5 = null;
											sboMenuItem4 = null;
											continue;
										}
										break;

									case "5":
										if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))
											{
												// Level 5 follows the same steps for up to three
												// missing ancestors, from level 4 up to level 2.
												if (sboMenuItem4 == null && htMenuOld.ContainsKey(i))
												{
													sI = htMenuOld[i].ToString();
													sI = sI.Substring(iLength+1, iLength) + "4" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
													iL1 = int.Parse(htMenuNew[sI].ToString());
													if (sboMenuItem3 == null && htMenuOld.ContainsKey(iL1))
													{
														sI = htMenuOld[iL1].ToString();
														sI = sI.Substring(iLength+1, iLength) + "3" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
														iL2 = int.Parse(htMenuNew[sI].ToString());
														if (sboMenuItem2 == null && htMenuOld.ContainsKey(iL2))
														{
															sI = htMenuOld[iL2].ToString();
															sI = sI.Substring(iLength+1, iLength) + "2" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
															iL3 = int.Parse(htMenuNew[sI].ToString());
															if (alMenu[iL3+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
															{
																iMenu = (alMenu[iL3+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[iL3+6].ToString());
																iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
																sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL3+2].ToString() , alMenu[iL3+3].ToString(), alMenu[iL3+9].ToString());
						
																if (alMenu[iL3+1].ToString() == "POPUP")
																	sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL3+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
																else
																	sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL3+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
																this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, iL3);
															}
															else
															{
																sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[iL3+2].ToString());
															}
														}
														if (alMenu[iL2+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
														{
															iMenu = (alMenu[iL2+6].ToString() == "") ? sboMenuItem2.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem2, alMenu[iL2+6].ToString());
															iMenu = (iMenu < 0) ? sboMenuItem2.SubMenus.Count : iMenu;
															sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL2+2].ToString() , alMenu[iL2+3].ToString(), alMenu[iL2+9].ToString());
						
															if (alMenu[iL2+1].ToString() == "POPUP")
																sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[iL2+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
															else
																sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[iL2+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
															this.CALLAZA_m_SetMenuItemImage(sboMenuItem3, alMenu, iL2);
														}
														else
														{
															sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[iL2+2].ToString());
														}
													}
													if (alMenu[iL1+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
													{
														iMenu = (alMenu[iL1+6].ToString() == "") ? sboMenuItem3.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem3, alMenu[iL1+6].ToString());
														iMenu = (iMenu < 0) ? sboMenuItem3.SubMenus.Count : iMenu;
														sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL1+2].ToString() , alMenu[iL1+3].ToString(), alMenu[iL1+9].ToString());
						
														if (alMenu[iL1+1].ToString() == "POPUP")
															sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
														else
															sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
														this.CALLAZA_m_SetMenuItemImage(sboMenuItem4, alMenu, iL1);
													}
													else
													{
														sboMenuItem4 = sboMenuItem3.SubMenus.Item(alMenu[iL1+2].ToString());
													}
												}
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem4.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem4, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem4.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem5, alMenu, i);
											}
											else
											{
												sboMenuItem5 = sboMenuItem4.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else
										{
											sboMenuItem6 = null;
											sboMenuItem5 = null;
											continue;
										}
										break;

									case "6":
										if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											// Level 6 can rebuild up to four ancestors. Unlike the
											// other levels, it adds its own item without checking
											// the UID prefix.
											if (sboMenuItem5 == null && htMenuOld.ContainsKey(i))
											{
												sI = htMenuOld[i].ToString();
												sI = sI.Substring(iLength+1, iLength) + "5" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
												iL1 = int.Parse(htMenuNew[sI].ToString());
												if (sboMenuItem4 == null && htMenuOld.ContainsKey(iL1))
												{
													sI = htMenuOld[iL1].ToString();
													sI = sI.Substring(iLength+1, iLength) + "4" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
													iL2 = int.Parse(htMenuNew[sI].ToString());
													if (sboMenuItem3 == null && htMenuOld.ContainsKey(iL2))
													{
														sI = htMenuOld[iL2].ToString();
														sI = sI.Substring(iLength+1, iLength) + "3" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
														iL3 = int.Parse(htMenuNew[sI].ToString());
														if (sboMenuItem2 == null && htMenuOld.ContainsKey(iL3))
														{
															sI = htMenuOld[iL3].ToString();
															sI = sI.Substring(iLength+1, iLength) + "2" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, iLength);
															iL4 = int.Parse(htMenuNew[sI].ToString());
															if (alMenu[iL4+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
															{
																iMenu = (alMenu[iL4+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[iL4+6].ToString());
																iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
																sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL4+2].ToString() , alMenu[iL4+3].ToString(), alMenu[iL4+9].ToString());
														
																if (alMenu[iL4+1].ToString() == "POPUP")
																	sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL4+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
																else
																	sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[iL4+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
																this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, iL4);
															}
															else
															{
																sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[iL4+2].ToString());
															}
														}
														if (alMenu[iL3+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
														{
															iMenu = (alMenu[iL3+6].ToString() == "") ? sboMenuItem2.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem2, alMenu[iL3+6].ToString());
															iMenu = (iMenu < 0) ? sboMenuItem2.SubMenus.Count : iMenu;
															sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL3+2].ToString() , alMenu[iL3+3].ToString(), alMenu[iL3+9].ToString());
						
															if (alMenu[iL3+1].ToString() == "POPUP")
																sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[iL3+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
															else
																sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[iL3+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
															this.CALLAZA_m_SetMenuItemImage(sboMenuItem3, alMenu, iL3);
														}
														else
														{
															sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[iL3+2].ToString());
														}
													}
													if (alMenu[iL2+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
													{
														iMenu = (alMenu[iL2+6].ToString() == "") ? sboMenuItem3.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem3, alMenu[iL2+6].ToString());
														iMenu = (iMenu < 0) ? sboMenuItem3.SubMenus.Count : iMenu;
														sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL2+2].ToString() , alMenu[iL2+3].ToString(), alMenu[iL2+9].ToString());
						
														if (alMenu[iL2+1].ToString() == "POPUP")
															sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[iL2+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
														else
															sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[iL2+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
														this.CALLAZA_m_SetMenuItemImage(sboMenuItem4, alMenu, iL2);
													}
													else
													{
														sboMenuItem4 = sboMenuItem3.SubMenus.Item(alMenu[iL2+2].ToString());
													}
												}
												if (alMenu[iL1+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace))
												{
													iMenu = (alMenu[iL1+6].ToString() == "") ? sboMenuItem4.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem4, alMenu[iL1+6].ToString());
													iMenu = (iMenu < 0) ? sboMenuItem4.SubMenus.Count : iMenu;
													sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[iL1+2].ToString() , alMenu[iL1+3].ToString(), alMenu[iL1+9].ToString());
						
													if (alMenu[iL1+1].ToString() == "POPUP")
														sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
													else
														sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[iL1+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
													this.CALLAZA_m_SetMenuItemImage(sboMenuItem5, alMenu, iL1);
												}
												else
												{
													sboMenuItem5 = sboMenuItem4.SubMenus.Item(alMenu[iL1+2].ToString());
												}
											}
											iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem5.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem5, alMenu[i+6].ToString());
											iMenu = (iMenu < 0) ? sboMenuItem5.SubMenus.Count : iMenu;
											sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
											if (alMenu[i+1].ToString() == "POPUP")
												sboMenuItem6 = sboMenuItem5.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
											else
												sboMenuItem6 = sboMenuItem5.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
											this.CALLAZA_m_SetMenuItemImage(sboMenuItem6, alMenu, i);
										}
										else
										{
											// Level 6 has no children, so only its own variable is
											// cleared and the loop goes on.
											sboMenuItem6 = null;
										}
										break;
								}
							}
						}
					}
				}
				#endregion
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Creates the Callaza menus extended - from CallazaMenu.xml to CallazaMenu Extended.
		/// </summary>
		private void CALLAZA_m_CreateMenusExtended()
		{
			try
			{
				#region Definition variables
				MenuItem sboMenuItem1 = null;
				MenuItem sboMenuItem2 = null;
				MenuItem sboMenuItem3 = null;
				MenuItem sboMenuItem4 = null;
				MenuItem sboMenuItem5 = null;
				MenuItem sboMenuItem6 = null;

				ArrayList alMenu = new ArrayList();
				int iMenu = 0;
				string sTxtMenu = "";
				bool bIsPermitted = true;
				CALLAZA_e_MenuInfo callaza_e_MenuInfo;
				#endregion

				foreach (DictionaryEntry callaza_a_deMenu in this.callaza_i_htMenus)
				{
					alMenu = (ArrayList)callaza_a_deMenu.Value;

					// Extended entries are built only while the add-on is active. Otherwise this
					// pass adds nothing and leaves the flag unchanged.
					if (this.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive)
						// normal menus
					{
						for (int i = 0; i < alMenu.Count; i += 10)
						{

							// Unlike the normal pass, every entry is visited here, whatever its
							// group, so the level variables also track the Normal parents.
							callaza_e_MenuInfo = (CALLAZA_e_MenuInfo)alMenu[i+4];
							// name of module -> disabled submenus or the Licence
							bIsPermitted = this.CALLAZA_m_IsPermittedMenuItem(ref alMenu, i);

							#region Extended Licence
							switch (alMenu[i].ToString())
							{
								case "1":
									if (bIsPermitted)
									{
										// An add-on top-level item is added only when missing. Any
										// other top-level item is only looked up, so it must
										// already exist.
										if (alMenu[i+2].ToString().StartsWith(this.CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode))
										{
											if (!this.callaza_i_sboModuleMenuItem.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? this.callaza_i_sboModuleMenuItem.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(this.callaza_i_sboModuleMenuItem, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? this.callaza_i_sboModuleMenuItem.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
												sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
											else
												sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
					
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem1, alMenu, i);
											}
											else
											{
												sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else
										{
											sboMenuItem1 = this.callaza_i_sboModuleMenuItem.SubMenus.Item(alMenu[i+2].ToString());
										}
									}
									break;

								case "2":
									if (bIsPermitted)
									{
										if (this.callaza_i_alInfoExtended.Contains(callaza_e_MenuInfo))
										{
											// Adding any extended item marks the extended menu as
											// loaded. CALLAZA_m_ExistMenusExtended reads this flag
											// to stop a second build.
											this.CALLAZA_p_MenuUserExtended = true;

											// The extended item is added only if no item with its
											// UID exists under the parent yet, so a repeated run
											// does not duplicate it.
											if (!sboMenuItem1.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem1.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem1, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem1.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem2 = sboMenuItem1.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem2, alMenu, i);
											}
											else
											{
												sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											// Upgrade entries are left out. continue moves to the
											// next entry without changing any level variable.
											continue;
										}
										else
										{
											// Normal entries already exist from
											// CALLAZA_m_CreateMenus. They are only looked up, so
											// their extended children attach to the right parent.
											sboMenuItem2 = sboMenuItem1.SubMenus.Item(alMenu[i+2].ToString());
										}
									}
									break;

								case "3":
									if (bIsPermitted)
									{
										if (this.callaza_i_alInfoExtended.Contains(callaza_e_MenuInfo))
										{
											this.CALLAZA_p_MenuUserExtended = true;

											if (!sboMenuItem2.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem2.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem2, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem2.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem3 = sboMenuItem2.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem3, alMenu, i);
											}
											else
											{
												sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											continue;
										}
										else
										{
											sboMenuItem3 = sboMenuItem2.SubMenus.Item(alMenu[i+2].ToString());
										}
									}
									break;

								case "4":
									if (bIsPermitted)
									{
										if (this.callaza_i_alInfoExtended.Contains(callaza_e_MenuInfo))
										{
											this.CALLAZA_p_MenuUserExtended = true;

											if (!sboMenuItem3.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem3.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem3, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem3.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem4 = sboMenuItem3.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem4, alMenu, i);
											}
											else
											{
												sboMenuItem4 = sboMenuItem3.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											continue;
										}
										else
										{
											sboMenuItem4 = sboMenuItem3.SubMenus.Item(alMenu[i+2].ToString());
										}
									}
									break;

								case "5":
									if (bIsPermitted)
									{
										if (this.callaza_i_alInfoExtended.Contains(callaza_e_MenuInfo))
										{
											this.CALLAZA_p_MenuUserExtended = true;

											if (!sboMenuItem4.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem4.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem4, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem4.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem5 = sboMenuItem4.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);
						
												this.CALLAZA_m_SetMenuItemImage(sboMenuItem5, alMenu, i);
											}
											else
											{
												sboMenuItem5 = sboMenuItem4.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											continue;
										}
										else
										{
											sboMenuItem5 = sboMenuItem4.SubMenus.Item(alMenu[i+2].ToString());
										}
									}
									break;

								case "6":
									if (bIsPermitted)
									{
										if (this.callaza_i_alInfoExtended.Contains(callaza_e_MenuInfo))
										{
											this.CALLAZA_p_MenuUserExtended = true;

											if (!sboMenuItem5.SubMenus.Exists(alMenu[i+2].ToString()))
											{
												iMenu = (alMenu[i+6].ToString() == "") ? sboMenuItem5.SubMenus.Count : this.CALLAZA_m_GetMenuItemPosition(sboMenuItem5, alMenu[i+6].ToString());
												iMenu = (iMenu < 0) ? sboMenuItem5.SubMenus.Count : iMenu;
												sTxtMenu = this.CALLAZA_m_SetMenuItemTxt(alMenu[i+2].ToString() , alMenu[i+3].ToString(), alMenu[i+9].ToString());
						
												if (alMenu[i+1].ToString() == "POPUP")
													sboMenuItem6 = sboMenuItem5.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_POPUP, iMenu);
												else
													sboMenuItem6 = sboMenuItem5.SubMenus.Add(alMenu[i+2].ToString(), sTxtMenu, BoMenuType.mt_STRING, iMenu);

												this.CALLAZA_m_SetMenuItemImage(sboMenuItem6, alMenu, i);
											}
											else
											{
												sboMenuItem6 = sboMenuItem5.SubMenus.Item(alMenu[i+2].ToString());
											}
										}
										else if (this.callaza_i_alInfoUpgrade.Contains(callaza_e_MenuInfo))
										{
											continue;
										}
										else
										{
											sboMenuItem6 = sboMenuItem5.SubMenus.Item(alMenu[i+2].ToString());
										}
									}
									break;
							}
							#endregion
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Gets menu structure for upgrade. Returns true if differences were find.
		/// </summary>
		/// <param name="callaza_a_htMenu1">New menu.</param>
		/// <param name="callaza_a_htMenu2">Old menu.</param>
		/// <param name="callaza_a_alMenu">Old menu.</param>
		/// <param name="callaza_a_iItems">10.</param>
		/// <param name="callaza_a_iMenuLength">The lenght of menu.</param>
		/// <param name="callaza_a_alInfo">Menu informations.</param>
		/// <returns></returns>
		private bool CALLAZA_m_GetMenuStructure(ref Hashtable callaza_a_htMenu1, ref Hashtable callaza_a_htMenu2, ArrayList callaza_a_alMenu, int callaza_a_iItems, int callaza_a_iMenuLength, ArrayList callaza_a_alInfo)
		{
			// Builds two lookups for the upgrade pass. htMenu1 maps a structural key to the list
			// offset of an entry. htMenu2 maps that offset back to the same key. The result is
			// true when at least one entry carries an info value found in callaza_a_alInfo.
			bool result = false;

			callaza_a_htMenu1.Clear();
			callaza_a_htMenu2.Clear();

			// c1 to c6 count the entries seen so far at each level. c2all to c6all hold the parent
			// number written as the last part of the keys of that level, and c2all stays 1
			// throughout.
			int c1 = 0;
			int c2 = 0;
			int c3 = 0;
			int c4 = 0;
			int c5 = 0;
			int c6 = 0;
			int c2all = 1;
			int c3all = 0;
			int c4all = 0;
			int c5all = 0;
			int c6all = 0;

			int j;
			int l = 0;

			// The first entry's level sets the starting l and parent numbers. A list that starts
			// at level 1, as every list from CALLAZA_m_GetMenuDescription does, only sets l to 0.
			string s = callaza_a_alMenu[0].ToString();

			switch (s)
			{
				case "1":
					l = 0;
					break;
				case "2":
					l = 1;
					break;
				case "3":
					c3all = 1;
					l = 2;
					break;
				case "4":
					c3all = 1;
					c4all = 1;
					l = 3;
					break;
				case "5":
					c3all = 1;
					c4all = 1;
					c5all = 1;
					l = 4;
					break;
				case "6":
					c3all = 1;
					c4all = 1;
					c5all = 1;
					c6all = 1;
					l = 5;
					break;
			}

			// Offsets step by callaza_a_iItems, which callers pass as 10, the width of one entry.
			for (int k = 0; k < callaza_a_alMenu.Count; k += callaza_a_iItems)
			{
				CALLAZA_e_MenuInfo callaza_e_MenuInfo = (CALLAZA_e_MenuInfo)callaza_a_alMenu[k+4];

				#region MenuInfo
				// result becomes true once any entry's info is in the given group. Keys are built
				// for every entry either way.
				result |= callaza_a_alInfo.Contains(callaza_e_MenuInfo);
				#endregion

				s = callaza_a_alMenu[k].ToString();

				// Example: levels 1, 2, 3, 2, 3 at offsets 0 to 40 give the keys [1]1[1], [1]2[1],
				// [1]3[1], [2]2[1] and [2]3[2], where [n] is CALLAZA_m_DoplnNaPocetZnakov(n, 3).
				// The part after the digit in [2]3[2] leads the upgrade pass to [2]2[1], the entry
				// at offset 30.
				switch (s)
				{
					case "1":
						l = 1;
						c1++;
						s = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c1, callaza_a_iMenuLength) + "1" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(1, callaza_a_iMenuLength);
						callaza_a_htMenu1.Add(s, k);
						break;

					// A level-2 entry that follows a deeper entry raises c3all by one. Otherwise
					// c3all is reset to c2all. The following level-3 entries use c3all as their
					// parent number.
					case "2":
						if (l > 2)
						{
							c3all++;
						}
						else
						{
							c3all = c2all;
						}
						l = 2;
						c2++;
						s = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c2, callaza_a_iMenuLength) + "2" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c2all, callaza_a_iMenuLength);
						callaza_a_htMenu1.Add(s, k);
						break;

					// Level 3 does the same for c4all, using l to tell whether the previous entry
					// was deeper than level 3.
					case "3":
						if (l > 3)
						{
							c4all++;
						}
						else
						{
							c4all = c3all;
						}
						l = 3;
						c3++;
						s = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c3, callaza_a_iMenuLength) + "3" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c3all, callaza_a_iMenuLength);
						callaza_a_htMenu1.Add(s, k);
						break;

					case "4":
						if (l > 4)
						{
							c5all++;
						}
						else
						{
							c5all = c4all;
						}
						l = 4;
						c4++;
						s = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c4, callaza_a_iMenuLength) + "4" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c4all, callaza_a_iMenuLength);
						callaza_a_htMenu1.Add(s, k);
						break;

					case "5":
						if (l > 5)
						{
							c6all++;
						}
						else
						{
							c6all = c5all;
						}
						l = 5;
						c5++;
						s = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c5, callaza_a_iMenuLength) + "5" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c5all, callaza_a_iMenuLength);
						callaza_a_htMenu1.Add(s, k);
						break;

					// Level-6 entries change no parent number, because no deeper level exists.
					case "6":
						l = 6;
						c6++;
						s = this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c6, callaza_a_iMenuLength) + "6" + this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_DoplnNaPocetZnakov(c6all, callaza_a_iMenuLength);
						callaza_a_htMenu1.Add(s, k);
						break;
				}
			}


			// The reverse table lets the caller go from an entry's offset to its key. Offsets are
			// unique, so Add never meets a repeated key here.
			foreach (object o in callaza_a_htMenu1.Keys)
			{
				s = o.ToString();
				j = int.Parse(callaza_a_htMenu1[s].ToString());

				callaza_a_htMenu2.Add(j, s);
			}

			return result;
		}

		/// <summary>
		/// Get menu item position.
		/// </summary>
		/// <param name="callaza_a_sboMenuItem">The SAP menu item.</param>
		/// <param name="callaza_a_sMenuUID">The Callaza menu UID.</param>
		/// <returns></returns>
		private int CALLAZA_m_GetMenuItemPosition(MenuItem callaza_a_sboMenuItem, string callaza_a_sMenuUID)
		{
			int position = -1;

			Menus sboSubmenus = callaza_a_sboMenuItem.SubMenus;

			// The loop does not stop at a match, so with repeated UIDs the last one wins. Example:
			// a match at index 2 returns 3, and no match returns -1.
			for (int index = 0; index < sboSubmenus.Count; index++)
			{
				if (sboSubmenus.Item(index).UID == callaza_a_sMenuUID)
				{
					position = index + 1;
				}
			}

			return position;
		}

		/// <summary>
		/// Sets the Callaza menu description by demo license.
		/// </summary>
		/// <param name="callaza_a_sMenuItem">The Callaza menu UID.</param>
		/// <param name="callaza_a_sMenuTxt">The Callaza menu description.</param>
		/// <param name="callaza_a_sDemo">The Callaza demo flag.</param>
		/// <returns></returns>
		private string CALLAZA_m_SetMenuItemTxt(string callaza_a_sMenuItem, string callaza_a_sMenuTxt, string callaza_a_sDemo)
		{
			string result = callaza_a_sMenuTxt;

			// " (demo)" is appended only in demo mode and only for entries whose demo slot is
			// exactly "Y".
			if (CALLAZA_DEMO.CALLAZA_p_UseDemo)
				if (callaza_a_sDemo == "Y")
					result += " (demo)";

			return result;
		}

		/// <summary>
		/// Sets the Callaza menu image.
		/// </summary>
		/// <param name="callaza_a_sboMenuItem">The SAP menu item.</param>
		/// <param name="callaza_a_alMenu">The ArrayList includes menu description.</param>
		/// <param name="callaza_a_iPoc">The start number of arraylist.</param>
		private void CALLAZA_m_SetMenuItemImage(MenuItem callaza_a_sboMenuItem, ArrayList callaza_a_alMenu, int callaza_a_iPoc)
		{
			// CallazaMenu.xml - path to menu image
			if (callaza_a_alMenu[callaza_a_iPoc+5].ToString() != "")
			{
				// The file name is appended to the images directory path with no separator added.
				// The configured path must already end with one, or the name must start with one.
				string sImageFile = this.CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_ImagesDirectoryPath + callaza_a_alMenu[callaza_a_iPoc+5].ToString();

				// A missing image file leaves the item without an image and raises no error.
				if (System.IO.File.Exists(sImageFile))
				{
					callaza_a_sboMenuItem.Image = sImageFile;
				}
			}
		}

		/// <summary>
		/// Returns true if menu item can be activate - AddOn was all OK.
		/// </summary>
		/// <returns></returns>
		private bool CALLAZA_m_EnabledMenuItem()
		{
			bool result = false;
			
			try
			{
				// When the add-on's overall status is false, the localized message for this form
				// and key is shown, with %par1% replaced by the main add-on's name. The handler
				// then gets false and runs nothing.
				result = CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK;
				
				if (!result)
				{
					this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_EnabledMenuItem_01");
					this.callaza_i_sErrMsg = this.callaza_i_sErrMsg.Replace("%par1%", CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_AddOnName);
					CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg, 1, "", "","");
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return result;
		}

		/// <summary>
		/// Returns true if menu item is permitted - is included in Licence Code.
		/// </summary>
		/// <param name="callaza_a_alMenu">The ArrayList alMenu to check Licence Index.</param>
		/// <param name="callaza_a_iPoc">The ArrayList alMenu to start item. It will check Index and SubIndex.</param>
		/// <returns></returns>
		private bool CALLAZA_m_IsPermittedMenuItem(ref ArrayList callaza_a_alMenu, int callaza_a_iPoc)
		{
			bool result = true;
			
			try
			{
				// Slot 7 is the module and slot 8 the submodule. An entry with no module is
				// permitted in both modes below.
				string sModul = callaza_a_alMenu[callaza_a_iPoc+7].ToString();
				
				// In demo mode the license is not consulted: an entry is permitted when it names
				// no module or its demo slot is "Y". Outside demo mode, an entry with a module is
				// passed to the business object's registration check together with its submodule.
				if (CALLAZA_DEMO.CALLAZA_p_UseDemo)
				{
					result = (sModul == "") || (callaza_a_alMenu[callaza_a_iPoc+9].ToString() == "Y");
				}
				else
				{
					if (sModul != "")
					{
						result = this.callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_IsRegisteredModul(sModul, callaza_a_alMenu[callaza_a_iPoc+8].ToString());
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			
			return result;
		}
        
		#endregion

		#region Event Handlers for Menu Clicks.
		/// <summary>
		/// Starts event handler for the callaza_m_MenuEvent_BeforeActionTRUE.
		/// Handles custom menu events.
		/// </summary>
		/// <param name="pVal">On return the MenuEvent that has been clicked.
		/// The important property in the form is the menu item's UID.</param>
		/// <param name="BubbleEvent">Left to true.</param>
		protected override void CALLAZA_m_MenuEvent_BeforeActionTRUE(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
		{
			#region Definition event handlers
			// BubbleEvent is an out parameter, and only the base call in finally assigns it. That
			// call runs whether the handler below succeeds or throws.
			try
			{  
				// The inner catch discards every exception from the handlers. A failing action
				// shows nothing here unless it reports the error itself, as the action methods
				// below do.
				try
				{
					string sDemo = "";
										
					#region Event Handlers
					// Each case runs the same gate: the add-on status check, then the demo check,
					// whose out message is shown when it fails. Only after both checks pass is the
					// action run.
					switch (pVal.MenuUID)
					{
                        // Opens the add-on form registered as CALLAZA_FDEFNAS and passes this menu
                        // object to it.
                        case "CALLAZA_EF_NastaveniaS":
                            if (this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FDEFNAS", this);
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
                            break;
                        
                        case "CALLAZA_EF_InicializaciaPOSTAROV":
                            if (CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_m_InicializaciaPOSTAROV();
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
                            break;

                        case "CALLAZA_EF_InicializaciaSERVISU":
                            if (CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                {
									// The service installation form opens only when the processing
									// mode is "A". Any other mode gets a localized notice instead.
									if (CALLAZA_p_AddOn.CALLAZA_p_RezimSpracovania == "A")
									{
										this.CALLAZA_m_InstalaciaSluzby();
									}
									else
									{
										this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_MenuEvent_BeforeActionTRUE_01");
										this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg, 1, "", "","");
									}
                                }
								else
								{
									this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
								}
                            }
                            break;

                        case "CALLAZA_EF_NKontrolaNastaveni":
                            // The && calls CALLAZA_m_EnabledMenuItem a second time only when the
                            // first call returned true, so its notice appears at most once.
                            if (this.CALLAZA_m_EnabledMenuItem() && this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_m_KontrolaNastaveni();
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
                            break;

                        case "CALLAZA_EF_KontrolaNastaveni":
                            // This case runs the same steps as the previous one, so both menu UIDs
                            // open the same check form.
                            if (this.CALLAZA_m_EnabledMenuItem() && this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_m_KontrolaNastaveni();
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
                            break;

						case "CALLAZA_EF_PrijemPosty":
                            if (this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_m_PrijemPosty();
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
							 }
							break;

						// After the same checks, the click is passed on to the application's menu
						// item with UID 39725.
						case "CALLAZA_EF_Menu39725":
                            if (this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.ActivateMenuItem("39725");
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
                            break;

                        case "CALLAZA_EF_PrehladKomunikacie":
                            if (this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_m_PrehladKomunikacie();
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
                            break;

						// After the same checks, the click is passed on to the application's menu
						// item with UID 15999.
						case "CALLAZA_EF_Menu15999":
                            if (this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.ActivateMenuItem("15999");
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
							break;

						case "CALLAZA_EF_Mapper":
                            if (this.CALLAZA_m_EnabledMenuItem())
                            {
                                if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
                                    this.CALLAZA_m_Mapper();
                                else
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
                            }
							break;

						// The three document cases act on the form whose UID the add-on stored in
						// CALLAZA_p_SAPFormUID, not on anything read from pVal.
						case "CALLAZA_EF_SAPFORM_VXML":
							if (this.CALLAZA_m_EnabledMenuItem())
							{
								if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
									this.CALLAZA_m_HandleMenuDocEFVXML();
								else
									this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
							}
							break;

						case "CALLAZA_EF_SAPFORM_ODOS":
							if (this.CALLAZA_m_EnabledMenuItem())
							{
								if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
									this.CALLAZA_m_HandleMenuDocEFODOS();
								else
									this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
							}
							break;

						case "CALLAZA_EF_SAPFORM_STAV":
							if (this.CALLAZA_m_EnabledMenuItem())
							{
								if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sDemo))
									this.CALLAZA_m_HandleMenuDocEFSTAV();
								else
									this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sDemo, 1, "", "", "");
							}
							break;

					}
					#endregion

                }
				catch (Exception)
				{ }
			}
			#endregion
			finally
			{
				base.CALLAZA_m_MenuEvent_BeforeActionTRUE(ref pVal, out BubbleEvent);
			}
		}

        #region Menu functions
        /// <summary>
        /// Prijem alebo zmena statusu
        /// </summary>
        public void CALLAZA_m_PrijemPosty()
        {
            // Passed to the library as p_UzivateliaLogu. The document handlers below pass the same
            // one-element array.
            int[] uzivateliaLogu = { 1 };
            CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = null;
            
            try
            {
                // The context is built from the current SBO company. finally disposes it whether
                // the mail load succeeds or fails.
                clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
                CALLAZA.EFAKTURY.Lib.Api.Efaktura clsEfaktura = new CALLAZA.EFAKTURY.Lib.Api.Efaktura(clsKontext);
                clsEfaktura.p_UzivateliaLogu = uzivateliaLogu;
                // Library messages go to the status bar. Error messages stay longer and are shown
                // as errors; the others show briefly as success.
                clsEfaktura.p_Hlasenie = (sText, bChyba) =>
                {
                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(sText, (bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short), (bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success));
                };
                clsEfaktura.m_NacitajPostu();
            }
            catch (Exception ex)
            {
                // A failure is shown twice, on the status bar and in a message box, each prefixed
                // with the form name and method name.
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_PrijemPosty :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_PrijemPosty :: " + ex.Message, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel, "", "");
            }
            finally
            {
                if (clsKontext != null)
                {
                    clsKontext.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Prehlad Komunikacie (Zoznam odoslanych dokumentov).
        /// </summary>
        public void CALLAZA_m_PrehladKomunikacie()
        {
			try
			{
				// The context is handed to the form, which has p_VlastnikKontextu set, and this
				// method does not dispose it.
				CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
				CALLAZA.EFAKTURY.Ui.FormPrehlad clsForma = new CALLAZA.EFAKTURY.Ui.FormPrehlad(this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication, clsKontext);
				clsForma.p_VlastneUdalosti = true;
				clsForma.p_VlastnikKontextu = true;
				clsForma.m_Otvor();
			}
			catch (Exception ex)
			{
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_PrehladKomunikacie :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
				// The message box shows ex.ToString(), which includes the stack trace, while the
				// status bar shows only the message.
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_PrehladKomunikacie :: " + ex.ToString(), 1, "Ok", "", "");
			}
        }

        /// <summary>
        /// Mapper
        /// </summary>
        public void CALLAZA_m_Mapper()
        {
			CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = null;

            try
            {
                clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);

				IDbConnection clsDb = clsKontext.p_Connection;
				// The lambda captures this copy instead of clsKontext, because clsKontext is set
				// to null below. The second callback given to MapperHost.m_Otvor disposes the
				// context when it is invoked.
				CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsZahod = clsKontext;
				CALLAZA.EFAKTURY.Mapper.MapperHost.m_Otvor(clsDb, clsKontext.p_Platform, clsKontext.p_CompanyDb, clsKontext.p_CommonDb, null,
					() => { clsZahod.Dispose(); });
				// After a successful handoff the local reference is cleared. The catch below then
				// disposes the context only when the failure happened before this point.
				clsKontext = null;

				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText("dFeMapper sa otvara v samostatnom okne.", BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
            }
            catch (Exception ex)
            {
				if (clsKontext != null)
				{
					// Errors while disposing are ignored, so the original error is still the one
					// reported.
					try { clsKontext.Dispose(); } catch { }
				}

                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_Mapper :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_Mapper :: " + ex.Message, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel, "", "");
            }
        }
		
		/// <summary>
		/// Kontrola nastaveni
		/// </summary>
		public void CALLAZA_m_KontrolaNastaveni()
		{
			try
			{
				CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
				CALLAZA.EFAKTURY.Ui.FormKontroly clsForma = new CALLAZA.EFAKTURY.Ui.FormKontroly(this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication, clsKontext);
				// The form receives its check through p_Kontrola, and this menu always passes
				// "OP".
				clsForma.p_Kontrola = "OP";
				clsForma.p_VlastneUdalosti = true;
				clsForma.p_VlastnikKontextu = true;
				clsForma.m_Otvor();
			}
			catch (Exception ex)
			{
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_KontrolaNastaveni :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_KontrolaNastaveni :: " + ex.ToString(), 1, "Ok", "", "");
			}
		}

        /// <summary>
        /// Inicializace postaru
        /// </summary>
        public void CALLAZA_m_InicializaciaPOSTAROV()
        {
            try
            {
                // Same steps as the check form: the context is created, handed to the form and not
                // disposed here.
                CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
                CALLAZA.EFAKTURY.Ui.FormInstalacia clsForma = new CALLAZA.EFAKTURY.Ui.FormInstalacia(this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication, clsKontext);
                clsForma.p_VlastneUdalosti = true;
                clsForma.p_VlastnikKontextu = true;
                clsForma.m_Otvor();
            }
            catch (Exception ex)
            {
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_InicializaciaPOSTAROV :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_InicializaciaPOSTAROV :: " + ex.ToString(), 1, "Ok", "", "");
            }
        }

        /// <summary>
        /// Inicializace servisu
        /// </summary>
        public void CALLAZA_m_InstalaciaSluzby()
        {
            try
            {
                // Same steps again, this time for the service installation form.
                CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
                CALLAZA.EFAKTURY.Ui.FormInstalaciaSluzby clsForma = new CALLAZA.EFAKTURY.Ui.FormInstalaciaSluzby(this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication, clsKontext);
                clsForma.p_VlastneUdalosti = true;
                clsForma.p_VlastnikKontextu = true;
                clsForma.m_Otvor();
            }
            catch (Exception ex)
            {
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_InstalaciaSluzby :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_InstalaciaSluzby :: " + ex.ToString(), 1, "Ok", "", "");
            }
        }

        /// <summary>
        /// AKcia pre XML
        /// </summary>
		private void CALLAZA_m_HandleMenuDocEFVXML()
		{
			// Passed as p_ZaloznyValidator. Of the three document actions, only validation sets
			// it.
			string sZaloznyValidator = "SFT"; 

			int[] uzivateliaLogu = { 1 };
			CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = null;
			
			try
			{
				// Reads the document from the first DB data source of the form stored as
				// CALLAZA_p_SAPFormUID, which must still be open.
				SAPbouiCOM.DBDataSource datasource1 = this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item(this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID).DataSources.DBDataSources.Item(0);
				// DocEntry is read from row 0 of that data source. A form with no such form UID or
				// data source makes this throw, and the catch below reports it.
				string sDocEntry = datasource1.GetValue("DocEntry", 0).Trim();
				string sObjType = "";
				// Reading ObjType may throw when the source has no such field. The failure is
				// swallowed and leaves the value empty.
				try
				{
					sObjType = datasource1.GetValue("ObjType", 0).Trim();
				}
				catch
				{}
				// An empty object type falls back to "13" before the library is called.
				if (string.IsNullOrEmpty(sObjType))
				{
					sObjType = "13";
				}
				
				// An empty DocEntry stops here with a localized notice, before any context is
				// created.
				if (string.IsNullOrEmpty(sDocEntry))
				{
					this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_HandleMenuDocEFVXML_01"), 1, "", "", "");
				}
				else
				{
					string sPreOdoslanie = "";
					sPreOdoslanie = this.CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie;
					// A null setting is treated as empty. Without this value no library action
					// starts and a second localized notice is shown.
					sPreOdoslanie = sPreOdoslanie == null ? "" : sPreOdoslanie.Trim();

					if (string.IsNullOrEmpty(sPreOdoslanie))
					{
						this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_HandleMenuDocEFVXML_02"), 1, "", "", "");
					}
					else
					{
						clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
						CALLAZA.EFAKTURY.Lib.Api.Efaktura clsEfaktura = new CALLAZA.EFAKTURY.Lib.Api.Efaktura(clsKontext);
						clsEfaktura.p_ZaloznyValidator = sZaloznyValidator;
						clsEfaktura.p_UzivateliaLogu = uzivateliaLogu;
						clsEfaktura.p_Hlasenie = (sText, bChyba) =>
						{
							this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(sText, (bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short), (bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success));
						};
						// int.Parse throws on a non-numeric DocEntry. The catch reports the error,
						// and finally still disposes the context, which was created before the
						// parse.
						clsEfaktura.m_Validuj(sObjType, int.Parse(sDocEntry), sPreOdoslanie);
					}
				}
			}
			catch (Exception ex)
			{
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFVXML :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFVXML :: " + ex.ToString(), 1, "Ok", "", "");
			}
			finally
			{
				// The context is disposed whether validation succeeded or failed.
				if (clsKontext != null)
				{
					clsKontext.Dispose();
				}
			}
		}
		
        /// <summary>
        /// Akcia pre ODOS
        /// </summary>
		private void CALLAZA_m_HandleMenuDocEFODOS()
		{
			int[] uzivateliaLogu = { 1 };
			CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = null;

			try
			{
				// Reads and checks the document the same way as CALLAZA_m_HandleMenuDocEFVXML,
				// without a fallback validator, and passes it to m_Odosli.
				SAPbouiCOM.DBDataSource datasource1 = this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item(this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID).DataSources.DBDataSources.Item(0);
				string sDocEntry = datasource1.GetValue("DocEntry", 0).Trim();
				string sObjType = "";
				try
				{
					sObjType = datasource1.GetValue("ObjType", 0).Trim();
				}
				catch
				{}
				if (string.IsNullOrEmpty(sObjType))
				{
					sObjType = "13";
				}

				if (string.IsNullOrEmpty(sDocEntry))
				{
					this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_HandleMenuDocEFODOS_01"), 1, "", "", "");
				}
				else
				{
					string sPreOdoslanie = "";
					sPreOdoslanie = this.CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie;
					sPreOdoslanie = sPreOdoslanie == null ? "" : sPreOdoslanie.Trim();

					if (string.IsNullOrEmpty(sPreOdoslanie))
					{
						this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_HandleMenuDocEFODOS_02"), 1, "", "", "");
					}
					else
					{
						clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
						CALLAZA.EFAKTURY.Lib.Api.Efaktura clsEfaktura = new CALLAZA.EFAKTURY.Lib.Api.Efaktura(clsKontext);
						clsEfaktura.p_UzivateliaLogu = uzivateliaLogu;
						clsEfaktura.p_Hlasenie = (sText, bChyba) =>
						{
							this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(sText, (bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short), (bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success));
						};
						// The object type, the parsed DocEntry and the trimmed setting are passed
						// together, so a parse failure throws before the library is called.
						clsEfaktura.m_Odosli(sObjType, int.Parse(sDocEntry), sPreOdoslanie);
					}
				}
			}
			catch (Exception ex)
			{
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFODOS :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFODOS :: " + ex.ToString(), 1, "Ok", "", "");
			}
			finally
			{
				if (clsKontext != null)
				{
					clsKontext.Dispose();
				}
			}
		}
		
        /// <summary>
        /// Akcia pre Stav
        /// </summary>
		private void CALLAZA_m_HandleMenuDocEFSTAV()
		{
			int[] uzivateliaLogu = { 1 };
			CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext clsKontext = null;
			
			try
			{
				// Reads and checks the document as the other two document actions do, then passes
				// it to m_ZistiStav.
				SAPbouiCOM.DBDataSource datasource1 = this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.Item(this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID).DataSources.DBDataSources.Item(0);
				string sDocEntry = datasource1.GetValue("DocEntry", 0).Trim();
				string sObjType = "";
				try
				{
					sObjType = datasource1.GetValue("ObjType", 0).Trim();
				}
				catch
				{}
				if (string.IsNullOrEmpty(sObjType))
				{
					sObjType = "13";
				}
				
				if (string.IsNullOrEmpty(sDocEntry))
				{
					this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_HandleMenuDocEFSTAV_01"), 1, "", "", "");
				}
				else
				{
					string sPreOdoslanie = "";
					sPreOdoslanie = this.CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie;
					sPreOdoslanie = sPreOdoslanie == null ? "" : sPreOdoslanie.Trim();

					if (string.IsNullOrEmpty(sPreOdoslanie))
					{
						this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_Lang.CALLAZA_m_GetErrMsgMenu(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_HandleMenuDocEFSTAV_02"), 1, "", "", "");
					}
					else
					{
						clsKontext = CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext.m_ZConfigu(this.CALLAZA_p_AddOn.CALLAZA_p_SboCompany);
						CALLAZA.EFAKTURY.Lib.Api.Efaktura clsEfaktura = new CALLAZA.EFAKTURY.Lib.Api.Efaktura(clsKontext);
						clsEfaktura.p_UzivateliaLogu = uzivateliaLogu;
						clsEfaktura.p_Hlasenie = (sText, bChyba) =>
						{
							this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(sText, (bChyba ? BoMessageTime.bmt_Long : BoMessageTime.bmt_Short), (bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success));
						};
						// As in the other document actions, finally disposes the context created
						// just above, even when this call throws.
						clsEfaktura.m_ZistiStav(sObjType, int.Parse(sDocEntry), sPreOdoslanie);
					}
				}
			}
			catch (Exception ex)
			{
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.StatusBar.SetText(this.callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFSTAV :: " + ex.Message, BoMessageTime.bmt_Long, BoStatusBarMessageType.smt_Error);
				this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sFormName + ".CALLAZA_m_HandleMenuDocEFSTAV :: " + ex.ToString(), 1, "Ok", "", "");
			}
			finally
			{
				if (clsKontext != null)
				{
					clsKontext.Dispose();
				}
			}
		}
		#endregion
        
		#endregion
	}
}
