/*
 * Hooks into standard SAP Business One forms rather than a form of its own. Each handler acts only
 * when CALLAZA_m_EnabledAction reports the add-on active and fully started, and the demo check
 * passes. On load it reacts to two form types. On a right-click over one of five document types in
 * OK mode, it adds four context menu entries under menu 1280 and stores that form's UID in the
 * add-on. After the click is processed, it removes those entries again.
 */
using System;
using SAPbouiCOM;
using CALLAZA.Base;
using CALLAZA.Base.Form;
using CALLAZA.Base.AddOn;

namespace CALLAZA.EFAKTURY
{
	/// <summary>
	///     "EFAKTURY-sapform-ext"
	/// </summary>
	public class CALLAZA_SAPFORM : CALLAZA_Form
	{
		#region 1 ###################################### FIELDS ##################################
		
		#region   1.0 //--------------------------------- Internals	

		private Int32					_iFormModeBeforeActionTRUE;

		CALLAZA_AddOn callaza_i_clsAddOn;

		#endregion

		#region   1.2 //--------------------------------- Edit fields

		/// <summary>
		/// Query read from the SQL source file in the constructor.
		/// </summary>
		string callaza_i_sSelectFPOSTAR;
		
		

		#endregion


		#endregion ##################################### FIELDS ###############################





		#region 2 ###################################### PROPERTIES ##############################

		#region   2.3 //--------------------------------- AddOn

		public CALLAZA_AddOn
			CALLAZA_p_AddOn
		{
			get
			{
				return callaza_i_clsAddOn;
			}
		}
		#endregion

		#region   2.2 //--------------------------------- Bussiness
		public CALLAZA_Bussiness
			CALLAZA_p_Bussiness
		{
			get
			{
				return callaza_i_clsAddOn.CALLAZA_p_Bussiness;
			}
		}
		#endregion

		#endregion ##################################### PROPERTIES ###########################

		#region 3 ###################################### CONSTRUCTORS ############################

		public CALLAZA_SAPFORM(	CALLAZA_AddOn callaza_a_clsAddOn,
							string callaza_a_sFormName,
							Object callaza_a_ParentObject)
							: base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
		{
            callaza_i_sFormName					= "CALLAZA_SAPFORM";
			callaza_i_sErrMsg						= String.Empty;
			_iFormModeBeforeActionTRUE			= -1;


			callaza_i_sSelectFPOSTAR				= "";


			//----------------------------------------------------------------------- CALLAZA_AddOn
			callaza_i_clsAddOn						= callaza_a_clsAddOn;

			#region //----------------------------------------------------------------------- Query
			// Needs callaza_i_clsAddOn already assigned, because CALLAZA_p_Bussiness reads it.
			callaza_i_sSelectFPOSTAR				= CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
			
		
			#endregion 
		}
		#endregion ##################################### CONSTRUCTORS #########################

		#region 4 ###################################### EVENT HANDLERS ##########################

		#region   4.1 //--------------------------------- FORM_LOAD

		/// <summary>
		/// After a form loads, reacts by form type when the add-on is enabled and the demo check
		/// passes. Exceptions are wrapped with the form name, and the base handler is then skipped.
		/// </summary>
		protected override void CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
		{
			//---------------------------------
            string lv_sErrMsg			= "";

			
			//--------------------------------- 
			try
			{
				if (CALLAZA_m_EnabledAction(false))
				{

					//--------------------------------- DEMO
					if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, CALLAZA_p_Bussiness, out lv_sErrMsg))
					{
						// Any other form type passes through with nothing done here.
						switch (pVal.FormTypeEx)
						{
							
							case "234000093":				//KDOKLAD-faktura odber.
								CALLAZA_p_Bussiness.CALLAZA_m_KodyDokladovDoED();
								break;

							case "228":						//Podnik
								// Passes the stored caller form so the handler can tell whether
								// this load came from CALLAZA_FDEFNAS.
								CALLAZA_m_HandleForm228_LoadF(pVal, CALLAZA_p_CallerForm);
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_FORM_LOAD_BeforeActionFALSE :: " + ex.Message);
			}
			//------------------------------------------------------------------- Base
			base.CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref pVal, out BubbleEvent);
		}

		#endregion

		#region   4.2 //--------------------------------- RIGHT_CLICK

		/// <summary>
		/// Adds the add-on's entries to the right-click menu of a listed document form, only while
		/// that form is in OK mode.
		/// </summary>
		protected override void CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref ContextMenuInfo ContextMenuInfo, out bool BubbleEvent)
		{

    		//---------------------------------
			string lv_sErrMsg			= "";
			

            //---------------------------------
			try
			{
				if (CALLAZA_m_EnabledAction(false))
				{
					//--------------------------------- DEMO
					if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, CALLAZA_p_Bussiness, out lv_sErrMsg))
					{
						// The form is looked up by the UID from the context menu event, not by
						// this wrapper's own form.
						Form	lv_FormUID	= CALLAZA_p_SboApplication.Forms.Item(ContextMenuInfo.FormUID);

						//--------------------------------- 
						if (lv_FormUID.Mode == BoFormMode.fm_OK_MODE)
						{
							switch (lv_FormUID.TypeEx)
							{
								case "133" :		//Faktúra - pohľadávky (Ponuka?)
								case "70008":		//Dodací list
								case "179":			//Dobropis
								case "65300":		//Faktúra - zálohová
								case "70012":		//Dobropis - zálohový
									//------------------------
									CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID	= "";

									//------------------------
									callaza_i_sErrMsg					= CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_03");
									// Labels come from language resources; positions 1 to 4 give
									// the order STAV, ODOS, VXML, GXML.
									CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_STAV", callaza_i_sErrMsg, true, 1);

									callaza_i_sErrMsg					= CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_02");
									CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_ODOS", callaza_i_sErrMsg, true, 2);

									callaza_i_sErrMsg					= CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_01");
									CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_VXML", callaza_i_sErrMsg, true, 3);

									callaza_i_sErrMsg					= CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_04");
									CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_GXML", callaza_i_sErrMsg, true, 4);
									//------------------------
									CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID	= ContextMenuInfo.FormUID;
									break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE :: " + ex.Message);
			}

			//------------------------------------------------------------------- Base
			base.CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref ContextMenuInfo, out BubbleEvent);
		}






		/// <summary>
		/// Removes the four entries after the right-click is processed, under the same add-on,
		/// demo, mode and form-type checks. When any check fails, the entries stay in the menu.
		/// </summary>
		protected override void CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref ContextMenuInfo ContextMenuInfo, out bool BubbleEvent)
		{
			//---------------------------------
			string lv_sErrMsg			= "";


			//---------------------------------
			if (CALLAZA_m_EnabledAction(false))
			{
				//---------------------------------
				if (CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, CALLAZA_p_Bussiness, out lv_sErrMsg))
				{
					Form	lv_FormUID	= CALLAZA_p_SboApplication.Forms.Item(ContextMenuInfo.FormUID);

					//---------------------------------
					if (lv_FormUID.Mode == BoFormMode.fm_OK_MODE)
					{
						switch (lv_FormUID.TypeEx)
						{
							case "133" :		//Faktúra - pohľadávky (Ponuka?)
							case "70008":		//Dodací list
							case "179":			//Dobropis
							case "65300":		//Faktúra - zálohová
							case "70012":		//Dobropis - zálohový
								//----------------------------------------------------------------------- Remove Context Menu
								CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_VXML");
								CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_ODOS");
								CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_STAV");
								CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_GXML");
								break;
						}
					}
				}
			}

			//------------------------------------------------------------------- Base
			base.CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref ContextMenuInfo, out BubbleEvent);
		}

		#endregion 

		#endregion ##################################### EVENT HANDLERS #######################





		#region 5 ###################################### PRIVATE METHODS #########################

		#region   5.1 //--------------------------------- CALLAZA_m_EnabledAction
		/// <summary>
		/// Returns true only when the add-on is active and reported all OK. When it is active but
		/// not all OK, a message naming the main add-on through %par1% is shown if asked. When it
		/// is inactive, false is returned silently. Every call in this class passes false.
		/// </summary>
		private Boolean CALLAZA_m_EnabledAction(Boolean callaza_a_bMessageBox)
		{
			//---------------------------------
            Boolean lv_bRetCode					= false;

			//---------------------------------
			try
			{
				if (((CALLAZA_p_AddOn.CALLAZA_p_AddOnActive)) && (CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK))
				{
					lv_bRetCode					= true;
				}
				else if (((CALLAZA_p_AddOn.CALLAZA_p_AddOnActive)) && (!CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK))
				{
					//----------------------------------------------------------------------- Usermessage
					if (callaza_a_bMessageBox)
					{
						callaza_i_sErrMsg				= CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_EnabledAction_01");
						callaza_i_sErrMsg				= callaza_i_sErrMsg.Replace("%par1%", CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_AddOnName);
						((IApplication)CALLAZA_p_AddOn.CALLAZA_p_SboApplication).MessageBox(callaza_i_sErrMsg, 1, "", "", "");
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			//---------------------------------
			return lv_bRetCode;
		}

		#endregion

        #region   5.2 //--------------------------------- CALLAZA_m_HandleForm

		/// <summary>
		/// Called when form type 228 loads, with the stored caller form; it does nothing when there
		/// is no caller.
		/// </summary>
		private void CALLAZA_m_HandleForm228_LoadF(ItemEvent pVal, CALLAZA_Form callaza_a_clsCallerForm)
        {
            if (callaza_a_clsCallerForm != null)
            {
                try
                {
					//---------------------------------
                    if (callaza_a_clsCallerForm.CALLAZA_p_FormName == "CALLAZA_FDEFNAS")
					{
						// The item is clicked only when the form was opened from CALLAZA_FDEFNAS.
						// The caller is then cleared, so later loads of the same form type do not
						// repeat the click.
						CALLAZA_p_SboApplication.Forms.Item(pVal.FormUID).Items.Item("540002022").Click(BoCellClickType.ct_Regular);
						CALLAZA_p_CallerForm			= null;

                    }
                }
                catch (Exception ex)
                {
                    // Errors are wrapped with the form name and method and passed on to the load
                    // handler, which wraps them again.
                    throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_HandleForm228_LoadF :: " + ex.Message);
                }
            }
        }

		#endregion

        #region   5.3 //--------------------------------- CALLAZA_m_CreateContextMenu

		/// <summary>
		/// Adds a string entry under menu 1280 with the given UID, label, enabled state and
		/// position.
		/// </summary>
		public void CALLAZA_m_CreateContextMenu(string callaza_a_sMenuUID, string callaza_a_sString, bool callaza_a_bEnabled, int callaza_a_iPosition)
		{
			//-----------------------------
			try
			{
				SAPbouiCOM.Menus lv_MenuCollection = CALLAZA_p_SboApplication.Menus.Item("1280").SubMenus;

				//-----------------------------------------------------------------------
				if (!lv_MenuCollection.Exists(callaza_a_sMenuUID))
				{
					SAPbouiCOM.MenuCreationParams	lv_CreationPackage	= (SAPbouiCOM.MenuCreationParams)CALLAZA_p_SboApplication.CreateObject(BoCreatableObjectType.cot_MenuCreationParams);
					lv_CreationPackage.Type			= BoMenuType.mt_STRING;
					lv_CreationPackage.UniqueID		= callaza_a_sMenuUID;
					lv_CreationPackage.String		= callaza_a_sString;
					lv_CreationPackage.Enabled		= callaza_a_bEnabled;
					lv_CreationPackage.Position		= callaza_a_iPosition;

					lv_MenuCollection.AddEx(lv_CreationPackage);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(callaza_i_sFormName + " :: CALLAZA_m_CreateContextMenu :: " + ex.Message);
			}
			//-----------------------------
		}

		#endregion
			


		#endregion ##################################### PRIVATE METHODS ######################
	}
}
