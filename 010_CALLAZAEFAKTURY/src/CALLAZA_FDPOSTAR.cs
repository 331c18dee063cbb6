/*
 * Edits one row of the CALLAZA_FPOSTAR user table from a form opened by a CALLAZA_FDEFNAS parent.
 * The constructor reads a query from the SQL source file. On load, the parent's pressed button
 * (ItemIP) decides which parent combo value goes into that query. When no row is found, a new one
 * is established with that code and filled from the parent. The password field is shown decrypted
 * and is encrypted again on save when the hidden flag CALLAZA_HSIFR is Y. Pressing OK in update
 * mode writes the changed items through the form data process, and closing deletes a row that is
 * still only established.
 */
using System;
using System.Collections;
using SAPbouiCOM;
using CALLAZA.Base;
using CALLAZA.Base.AddOn;
using CALLAZA.Base.Form;
using CALLAZA.Base.Record;

namespace CALLAZA.EFAKTURY
{
	/// <summary>
	///     "EFAKTURY-FEJ-primár"
	/// </summary>
	public class CALLAZA_FDPOSTAR : CALLAZA_Form
	{
		#region 1 ###################################### FIELDS ##################################

		#region   1.1 //--------------------------------- AddOn

		/// <summary>
		/// Add-on instance passed to the constructor; CALLAZA_p_AddOn returns it and
		/// CALLAZA_p_Bussiness reaches the business layer through it.
		/// </summary>
		CALLAZA_AddOn callaza_i_clsAddOn;

		#endregion

		#region   1.2 //--------------------------------- Edit fields ----------------------------

		/// <summary>
		/// Query text read from the SQL source file; CALLAZA_m_LoadForm replaces its
		/// callaza_parameter1 placeholder before giving it to the data supply.
		/// </summary>
		string callaza_i_sSelectPostar;

		#endregion

		#region   1.3 //--------------------------------- Parent fields --------------------------

		/// <summary>
		/// Parent form that opened this one, or null; both load methods read its ItemIP and its
		/// CALLAZA_CIPO and CALLAZA_CIPP combos.
		/// </summary>
		CALLAZA_FDEFNAS _clsFDEFNAS;

		#endregion

		#endregion ##################################### FIELDS ###############################





		#region 2 ###################################### PROPERTIES ##############################

		#region   1.1 //---------------------------------AddOn

		public CALLAZA_AddOn
			CALLAZA_p_AddOn
		{
			get
			{
				return callaza_i_clsAddOn;
			}
		}

		#endregion

		#region   1.3 //--------------------------------- Bussiness
		public CALLAZA_Bussiness
			CALLAZA_p_Bussiness
		{
			get
			{
				// Goes through CALLAZA_p_AddOn, so the add-on field must be set first; the
				// constructor assigns it before it reads the query.
				return CALLAZA_p_AddOn.CALLAZA_p_Bussiness;
			}
		}
		#endregion

		#endregion ##################################### PROPERTIES ###########################

		#region 3 ###################################### CONSTRUCTORS ############################

		public CALLAZA_FDPOSTAR(CALLAZA_AddOn callaza_a_clsAddOn,
							string callaza_a_sFormName,
							Object callaza_a_ParentObject)
							: base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
		{
			// Table name used when the row is established, updated and deleted, and in the
			// additive values.
			callaza_i_sUserTableName		= "CALLAZA_FPOSTAR";
			callaza_i_sFormName				= "CALLAZA_FDPOSTAR";
			callaza_i_sErrMsg				= string.Empty;
			callaza_i_htResize				= new Hashtable();
			callaza_i_bLoad					= true;
            callaza_i_sItemUID				= string.Empty;

            // Starts empty and is overwritten by the query read at the end of the constructor.
            callaza_i_sSelectPostar			= "";

            //----------------------------------------------------------------------- CALLAZA_AddOn
            callaza_i_clsAddOn				= callaza_a_clsAddOn;

			//----------------------------------------------------------------------- _clsFDEFNAS
			if ((callaza_a_ParentObject != null) && (CALLAZA_p_ParentObject.GetType().FullName == "CALLAZA.EFAKTURY.CALLAZA_FDEFNAS"))
			{
				// Only a CALLAZA_FDEFNAS parent is kept, matched by its full type name; any other
				// parent leaves _clsFDEFNAS null.
				_clsFDEFNAS				= (CALLAZA_FDEFNAS)CALLAZA_p_ParentObject;
			}

            //----------------------------------------------------------------------- Query
            callaza_i_sSelectPostar			= CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
		}

		#endregion ##################################### CONSTRUCTORS #########################





		#region 4 ###################################### EVENT HANDLERS ##########################

		#region   4.1 //--------------------------------- Form_Load

		/// <summary>
		/// Fills the form from data before the base load handler runs.
		/// </summary>
		protected override void CALLAZA_m_FormLoadEvent()
		{
			//--------------------------------------------------------------- LoadForm
			CALLAZA_m_LoadForm();

			//--------------------------------------------------------------- Base
			base.CALLAZA_m_FormLoadEvent();
		}

		#endregion

		#region   4.2 //--------------------------------- Form_Resize

		/// <summary>
		/// Only raises callaza_i_bResize; errors here are swallowed so the base handler always
		/// runs.
		/// </summary>
		protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			try
			{
				if (! callaza_i_bResize)
				{
					//----------------------------------------------------------------------- Resize
					callaza_i_bResize					= true;
				}
			}
			catch
			{
			}
			//------------------------------------------------------------------- Base
			base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out  BubbleEvent);
		}

		#endregion

		#region   4.3 //--------------------------------- COMBO_SELECT

		/// <summary>
		/// Marks a combo whose value changed so it is among the changed items sent on update; a
		/// failure is rethrown with the form name, and the base handler is then skipped.
		/// </summary>
		protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			try
			{
				if (pVal.ItemChanged)
				{
					//----------------------------------------------------------------------- Value Changed
					CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged	= true;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_COMBO_SELECT_BeforeActionFALSE:: " + ex.Message);
			}
			//------------------------------------------------------------------- Base
			base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
		}

		#endregion

		#region   4.4 //--------------------------------- VALIDATE


		//!!! Vizuálna kontrola
		protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			// Same marking as for combos, after an edited field is validated, but errors are
			// swallowed and the base handler still runs.
			try
			{
				if (pVal.ItemChanged)
				{
					//----------------------------------------------------------------------- Value Changed
					CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged	= true;
				}
			}
			catch
			{
			}
			//------------------------------------------------------------------- Base
			base.CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
		}


		//!!! Formálna kontrola + Bussiness kontrola
		protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			// There are no own checks yet, so the base validation alone decides the result.
			BubbleEvent							= true;


			if (BubbleEvent)
			{
				//------------------------------------------------------------------- Base
				base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);

			}
		}

		#endregion

		#region   4.5 //--------------------------------- ITEM_PRESSED

		/// <summary>
		/// The row is saved here, before SAP handles the OK button in update mode. A false result
		/// from the save, or any exception, leaves BubbleEvent false. That cancels the press and
		/// skips the base handler.
		/// </summary>
		protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			BubbleEvent							= true;

			try
			{
				//-------------------------------------------------------------------   {OK}
				if ((pVal.ItemUID == "1") && (pVal.FormMode == (int) BoFormMode.fm_UPDATE_MODE))
				{
					BubbleEvent					= CALLAZA_m_AktualizujPostara();
				}
			}
			catch
			{
				BubbleEvent						= false;
			}

			if (BubbleEvent)
			{
				//------------------------------------------------------------------- Base
				base.CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent);

			}
		}


		protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			try
			{
				// Items whose UID starts with CALLAZA_H are marked changed on every press, even
				// when ItemChanged is not reported, so they always go into the update.
				if (pVal.ItemUID.StartsWith("CALLAZA_H") || pVal.ItemChanged)
				{
					//----------------------------------------------------------------------- Value Changed
					CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged	= true;
				}
			}
			catch
			{
			}

			//------------------------------------------------------------------- Base
			base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
		}

		#endregion

		#region   4.6 //--------------------------------- FORM_CLOSE

		protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			BubbleEvent							= true;

			try
			{
			
				// While callaza_i_bThread is set, the close is refused and the base close handler
				// is not called.
				if (callaza_i_bThread)
				{
					BubbleEvent					= false;
				}
			}
			catch
			{
			}


			if (BubbleEvent)
			{
				//------------------------------------------------------------------- Base
				base.CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref pVal, out BubbleEvent);
			}
		}


		protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			// A row that the form data process still reports as only established is deleted by its
			// primary key value when the form closes; errors are swallowed so the base handler
			// still runs.
			try
			{
				//------------------------------------------------------------------- Close Unestablished form
				if (CALLAZA_p_FormDataProcess.CALLAZA_p_RecordOnlyEstablished)
				{
					CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(callaza_i_sUserTableName, CALLAZA_p_PrimaryKeyItem.CALLAZA_p_Value);
				}

			}
			catch
			{
			}

			//------------------------------------------------------------------- Base
			base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
		}

		#endregion 

		#endregion ##################################### EVENT HANDLERS #######################





		#region 5 ###################################### PRIVATE METHODS #########################

		#region   5.1 //--------------------------------- CALLAZA_m_LoadForm

		/// <summary>
		/// Runs from the load event. It sets the query parameter, reads the data, establishes a row
		/// if none exists, shows the password in plain text and puts the form into OK mode.
		/// callaza_i_bLoad is cleared only when every step succeeded.
		/// </summary>
		private void CALLAZA_m_LoadForm()
		{
			//----------------------
			try
			{
				//--------------------------------------------------------------- Defaultne nastavenia toolbar
				CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);

				//--------------------------------------------------------------- Nastav ciselnik Postary v zavislosti od parametra DEFNAS
                string lv = ""; 
				// Needs the form to be opened from CALLAZA_FDEFNAS, otherwise _clsFDEFNAS is null
				// here. When the parent's ItemIP matches neither case, the placeholder stays in
				// the query and lv stays empty.
				switch (_clsFDEFNAS.CALLAZA_p_ItemIP)
				{
					case "CALLAZA_BIPO":				//Odovzdanie
						lv								= _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Value;
						// Single quotes are doubled so the code fits inside an SQL string literal;
						// for example O'K becomes O''K. A null value becomes an empty string.
						callaza_i_sSelectPostar				= callaza_i_sSelectPostar.Replace("callaza_parameter1", (lv ?? "").Replace("'", "''"));
						break;


					case "CALLAZA_BIPP":				//Prijatie	
						lv								= _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Value;
						callaza_i_sSelectPostar				= callaza_i_sSelectPostar.Replace("callaza_parameter1", (lv ?? "").Replace("'", "''"));
						break;
				}

				//--------------------------------------------------------------- DataSupply
                CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(callaza_i_sSelectPostar);


				//--------------------------------------------------------------- ZALOZENIE
                string lv_sRetCode;
				// No row was found for the selected code, so one is established with
				// U_CALLAZA_KODP set to the code and U_CALLAZA_SIFR set to Y.
				if (CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount == 0)
				{
					string lv_sPrimaryKeyValue	= "";

					//----------------------------------------------------------- CALLAZA_p_AdditiveValues
					CALLAZA_p_AdditiveValues.Clear();
					// When the parent's ItemIP matched neither case, lv is empty and the new row
					// gets an empty code.
					CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_KODP", callaza_i_sUserTableName, "U_CALLAZA_KODP", lv);
					CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_SIFR", callaza_i_sUserTableName, "U_CALLAZA_SIFR", "Y");

					//----------------------------------------------------------- CALLAZA_p_FormDataProcess
                    CALLAZA_RecordResult lv_RecordEstablish = CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(callaza_i_sUserTableName, ref lv_sPrimaryKeyValue, null, CALLAZA_p_AdditiveValues);

					if (! lv_RecordEstablish.CALLAZA_p_IsError)
					{
						// The key returned by the establish call is put into the primary key item
						// before the data supply is read again.
						CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted	= lv_sPrimaryKeyValue;

						//------------------------------------------------------- CALLAZA_p_FormDataSupply
						CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
						CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();

						// Only a newly established row gets its code, name and type copied from
						// the parent.
						CALLAZA_m_LoadAktivacia();
					}
					else
					{
						((IApplication)CALLAZA_p_AddOn.CALLAZA_p_SboApplication).MessageBox(lv_RecordEstablish.CALLAZA_p_ErrorDescription, 1, "", "", "");
					}
				}
				else
				{
					// An existing row is shown as it was read, without copying values from the
					// parent.
					CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();
				}



				//--------------------------------------------------------------- Decrypt password
			    lv_sRetCode							= CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted;

				// Decryption runs only when the hidden flag is Y and a value is stored; an empty
				// password stays empty.
				if ((CALLAZA_p_Items.Item("CALLAZA_HSIFR").CALLAZA_p_ValueConverted == "Y") && (lv_sRetCode != ""))
				{
					CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted	= CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", lv_sRetCode);
				}



				//---------------------------------------------------------------
				if (! CALLAZA_p_SboForm.Selected)
				{
					// Brings the form to the front when it is not the selected form.
					CALLAZA_p_SboForm.Select();
				}

				//---------------------------------------------------------------
				CALLAZA_m_ModeOk();

				//---------------------------------------------------------------
				callaza_i_bLoad							= false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region   5.2 //--------------------------------- CALLAZA_m_LoadAktivacia

		/// <summary>
		/// Copies the parent's chosen code and its combo description into this row. CALLAZA_ETOK is
		/// set to O for the CALLAZA_BIPO button or to P for CALLAZA_BIPP.
		/// </summary>
		private void CALLAZA_m_LoadAktivacia()
		{
			//----------------------
			try
			{
				switch (_clsFDEFNAS.CALLAZA_p_ItemIP)
				{
					case "CALLAZA_BIPO":				//Odovzdanie
						CALLAZA_p_Items.Item("CALLAZA_EKODP").CALLAZA_p_Value			= _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Value;
						CALLAZA_p_Items.Item("CALLAZA_ENAZP").CALLAZA_p_Value			= _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_ComboDescription;
						CALLAZA_p_Items.Item("CALLAZA_ETOK").CALLAZA_p_Value				= "O";
						break;


					case "CALLAZA_BIPP":				//Prijatie	
						CALLAZA_p_Items.Item("CALLAZA_EKODP").CALLAZA_p_Value			= _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Value;
						CALLAZA_p_Items.Item("CALLAZA_ENAZP").CALLAZA_p_Value			= _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_ComboDescription;
						CALLAZA_p_Items.Item("CALLAZA_ETOK").CALLAZA_p_Value				= "P";
						break;
				}


				//---------------------------------------------------------------
				if  (_clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Value == _clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Value)
				{
					// When both parent combos hold the same code, the type becomes A and overrides
					// O or P. For example, CIPO = CIPP = X gives A whichever button was pressed.
					CALLAZA_p_Items.Item("CALLAZA_ETOK").CALLAZA_p_Value					= "A";
				}
			}
			catch (Exception ex)
			{
				// Wraps any failure with the form name and method, so the load fails and
				// callaza_i_bLoad stays set.
				throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_LoadAktivacia :: " + ex.Message);

			}
		}

		#endregion

		#region   5.3 //--------------------------------- CALLAZA_m_AktualizujPostara
		/// <summary>
		/// Saves the edited row. It returns true only when the mandatory items pass and the update
		/// reports no error, and the OK handler uses that result as BubbleEvent.
		/// </summary>
		private Boolean CALLAZA_m_AktualizujPostara()
		{
			//----------------------
			Boolean lv_bRetCode									= false;

			//----------------------
			try
			{
				//----------------------------------------------------------------- Formalna kontrola formulara (Needed Items):
                string lv_sErrMsg								= "";

				// A failed mandatory check shows its message and returns false without touching
				// the database.
				if (CALLAZA_p_FormDataProcess.CALLAZA_m_TestMandatoryItems(ref lv_sErrMsg))
				{
					//------------------------------------------------------------- CALLAZA_p_AdditiveValues
					CALLAZA_p_AdditiveValues.Clear();

					//------------------------------------------------------------- ENCRYPT Password
                    string lv_sPwd              = CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted;

                    // Encryption runs only for a non-empty password, and only when the hidden flag
                    // is Y.
                    if ((CALLAZA_p_Items.Item("CALLAZA_HSIFR").CALLAZA_p_ValueConverted == "Y") && (lv_sPwd != ""))
					{
                        // The encrypted text is longer than the typed password and must fit the
                        // length of the S_CALLAZA_PWD data source. When it does not fit, the
                        // password is left out of the update and the message shows the limit
                        // through %par1%.
                        int lv_iPwdLen			= CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_PWD").Length;
						lv_sPwd					= CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", lv_sPwd);

						if (lv_sPwd.Length <= lv_iPwdLen)
						{
							CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PWD", callaza_i_sUserTableName, "U_CALLAZA_PWD", lv_sPwd);
						}
						else
						{
							CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueChanged	= false;

							callaza_i_sErrMsg				= CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_AktualizujPostara_01");
							((IApplication)CALLAZA_p_AddOn.CALLAZA_p_SboApplication).MessageBox(callaza_i_sErrMsg.Replace("%par1%", lv_iPwdLen.ToString()), 1, "", "", "");
						}
					}
					else
					{
						// When the flag is not Y or the password is empty, the value goes into
						// U_CALLAZA_PWD as typed, including an empty string.
						CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PWD", callaza_i_sUserTableName, "U_CALLAZA_PWD", lv_sPwd);
					}


					//------------------------------------------------------------- UPDATE
					CALLAZA_RecordResult lv_RecordUpdate	= CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(callaza_i_sUserTableName, CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted, CALLAZA_p_ItemsChanged, CALLAZA_p_AdditiveValues);

                    // The update is keyed by the primary key and writes the changed items plus the
                    // additive values; the result is true only when it reported no error.
                    lv_bRetCode					    = ! lv_RecordUpdate.CALLAZA_p_IsError;

                    if (! lv_bRetCode)
                    {
                        ((IApplication)CALLAZA_p_AddOn.CALLAZA_p_SboApplication).MessageBox(lv_RecordUpdate.CALLAZA_p_ErrorDescription, 1, "", "", "");
                    }

					//------------------------------------------------------------- Refresh
					CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
					// The row is read back even after a failed update, so the form shows what is
					// stored.
					CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();

					// The password read back is the stored text, so under the same condition as on
					// load it is decrypted again for display.
					lv_sPwd						= CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted;

					if ((CALLAZA_p_Items.Item("CALLAZA_HSIFR").CALLAZA_p_ValueConverted == "Y") && (lv_sPwd != ""))
					{
						CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted	= CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", lv_sPwd);
					}
				}
				else
				{
					((IApplication)CALLAZA_p_AddOn.CALLAZA_p_SboApplication).MessageBox(lv_sErrMsg, 1, "", "", "");
				}
			}
			catch (Exception ex)
			{
				// An exception is wrapped with the form name; lv_bRetCode is then not returned,
				// and the OK handler treats this as false.
				throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_AktualizujPostara :: " + ex.Message);
			}

			//----------------------
			return lv_bRetCode;
		}

		#endregion


		#endregion ##################################### PRIVATE METHODS ######################
	}
}
