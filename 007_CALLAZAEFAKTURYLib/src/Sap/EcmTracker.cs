using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
	/// <summary>
	/// Sleduje elektronicke doklady v SAP B1 pomocou sluzby
	/// ElectronicCommunicationActionsService:
	///
	///   - Service type  = ServiceTypes.ElectronicCommunicationActionsService
	///   - Parametre     = ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionParams
	///   - Akcia (entry) = ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmAction
	///   - Log           = ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionLog
	///
	/// ObjectID a AssignedID sa tu NEGENERUJU, zapisuju sa len ak su zadane.
	/// </summary>
	public class EcmTracker : IEDocTracker
	{
		// ===========================================================
		//	METODY
		// ===========================================================

		#region INTERFACE IEDocTracker

		/// <summary>
		/// Najde akciu podla {protokol, SourceType, SourceObject}.
		///
		/// Ak nebol najdeny ziadny zaznam, vracia sa hodnota null.
		/// </summary>
		/// <param name="a_sCompanyDb">SAP COMPANY DB názov</param>
		/// <param name="a_sProtocol">Protokol spracovania</param>
		/// <param name="a_sObjType">SAP Objekt</param>
		/// <param name="a_iDocEntry">Docentry</param>
		/// <returns>Entry vlastnosti</returns>
		public EDocEntry m_FindByDocument(string a_sCompanyDb, string a_sProtocol, string a_sObjType, int a_iDocEntry)
		{
			// COM handles are kept as plain objects so the finally block can release whatever was
			// obtained, even when a later step throws.
			object oSvc = null;
			object oPar = null;
			object oAct = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				var par = (EcmActionDocParams)svc.GetDataInterface(ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionDocParams);
				oPar = par;

				// Null protocol and source type are sent as empty strings, so a null search
				// matches records stored with an empty value.
				par.Protocol = a_sProtocol == null ? "" : a_sProtocol;
				par.SourceType = a_sObjType == null ? "" : a_sObjType;
				par.SourceObject = a_iDocEntry;

				EcmAction act;
				try
				{
					act = svc.GetEcmActionByDoc(par);
				}
				catch(COMException cex)
				{
					// Only the "no matching records" error means not found; any other COM error
					// goes up to the caller unchanged.
					if(m_IsNotFound(cex))
						return null;
					throw;
				}

				oAct = act;
				return m_ToEntry(act);
			}
			finally
			{
				// Release runs in reverse order of acquisition: action, then parameters, then
				// service.
				m_Release(oAct);
				m_Release(oPar);
				m_Release(oSvc);
			}
		}

		/// <summary>
		/// Zapise novy zaznam
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_entry"></param>
		public EDocEntry m_CreateEntry(string a_sCompanyDb, EDocEntry a_entry)
		{
			if(a_entry == null)
				throw new ArgumentNullException("a_entry");

			object oSvc = null;
			object oAct = null;
			object oRet = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				// The action is filled on a blank data interface; ObjectID and AssignedID are set
				// only when given, never generated here.
				var act = (EcmAction)svc.GetDataInterface(ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmAction);
				oAct = act;

				act.Protocol = a_entry.p_Protocol == null ? "" : a_entry.p_Protocol;
				act.Type = (EcmActionTypeEnum)a_entry.p_Type;
				act.SourceType = a_entry.p_SourceType == null ? "" : a_entry.p_SourceType;
				act.SourceObject = a_entry.p_SourceObject;
				act.Status = (EcmActionStatusEnum)a_entry.p_Status;
				act.Message = m_Trim(a_entry.p_Message);

				if(!String.IsNullOrEmpty(a_entry.p_ObjectId))
					act.ObjectID = a_entry.p_ObjectId;
				if(!String.IsNullOrEmpty(a_entry.p_AssignedId))
					act.AssignedID = a_entry.p_AssignedId;
				// Zero in GenerationType means not given, so the service keeps its own default.
				if((int)a_entry.p_GenerationType != 0)
					act.GenerationType = (EcmActionGenerationTypeEnum)a_entry.p_GenerationType;

				// These fixed values are written on every new action; -1 marks batch line and
				// period as unused.
				act.Environment = 0;
				act.BusinessPlace = 0;
				act.DocumentBatchLine = -1;
				act.PeriodNumber = -1;
				act.PeriodYear = -1;
				var created = svc.AddEcmAction(act);
				oRet = created;

				EDocEntry entry_ = m_ToEntry(created);
				// ak service vratil akciu bez ID, dohladaj ju
				if(entry_ != null && entry_.p_ActionId == 0)
				{
					// When the returned action has ActionID 0, the record is looked up again by
					// protocol, source type and DocEntry. If that also finds nothing, the entry
					// with ID 0 is returned.
					EDocEntry oFound = m_FindByDocument(a_sCompanyDb, a_entry.p_Protocol, a_entry.p_SourceType, a_entry.p_SourceObject);
					if(oFound != null)
						return oFound;
				}
				return entry_;
			}
			finally
			{
				m_Release(oRet);
				m_Release(oAct);
				m_Release(oSvc);
			}
		}

		/// <summary>
		/// Odstrani akciu z DB SAP
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		public void m_DeleteEntry(string a_sCompanyDb, int a_iActionId)
		{
			object oSvc = null;
			object oPar = null;
			object oAct = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				// The action must be loaded first; deleting takes the loaded object, not a bare
				// ID.
				var act = m_LoadAction(svc, a_iActionId, out oPar);
				oAct = act;

				svc.DeleteEcmAction(act);
			}
			finally
			{
				m_Release(oAct);
				m_Release(oPar);
				m_Release(oSvc);
			}
		}

		/// <summary>
		/// Zapise stav spracovania a spravu
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		/// <param name="a_status"></param>
		/// <param name="a_sMessage"></param>
		public void m_UpdateStatus(string a_sCompanyDb, int a_iActionId, EDocStatus a_status, string a_sMessage)
		{
			this.m_UpdateStatus(a_sCompanyDb, a_iActionId, a_status, a_sMessage, null);
		}

		/// <summary>
		/// Zapise stav spracovania a spravu, a nastavi aj uzivatelske polia akcie.
		///
		/// Kazde pole sa hlada podla mena (case-insensitive),
		/// hodnota sa oreze na velkost pola.
		///
		/// Nazvy neexistujucich poli sa ticho preskocia.
		/// Ak je slovnik prazdny (null alebo count == 0), zapise sa iba stav a sprava.
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		/// <param name="a_status"></param>
		/// <param name="a_sMessage"></param>
		/// <param name="a_dicUserFields"></param>
		/// <returns>pocet nastavenych poli</returns>
		public int m_UpdateStatus(string a_sCompanyDb, int a_iActionId, EDocStatus a_status, string a_sMessage, IDictionary<string, string> a_dicUserFields)
		{
			int nSet = 0;

			object oSvc = null;
			object oPar = null;
			object oAct = null;
			object oFlds = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				var act = m_LoadAction(svc, a_iActionId, out oPar);
				oAct = act;

				// The status and the message (cut to 254 characters) are always overwritten, even
				// when only user fields are meant to change.
				act.Status = (EcmActionStatusEnum)a_status;
				act.Message = m_Trim(a_sMessage);

				// With no fields in the dictionary, UserFields is never touched and the return
				// value stays 0.
				if(a_dicUserFields != null && a_dicUserFields.Count > 0)
				{
					var flds = act.UserFields;
					oFlds = flds;
					nSet = m_SetUserFields(flds, a_dicUserFields);
				}

				// Nothing is saved until this call; user fields set above are lost if it throws.
				svc.UpdateEcmAction(act);
			}
			finally
			{
				m_Release(oFlds);
				m_Release(oAct);
				m_Release(oPar);
				m_Release(oSvc);
			}

			return nSet;
		}

		/// <summary>
		/// Vrati nazvy a velkosti uzivatelskych poli akcie
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		/// <returns>IList</returns>
		public IList<string> m_GetUserFieldNames(string a_sCompanyDb, int a_iActionId)
		{
			var oList = new List<string>();

			object oSvc = null;
			object oPar = null;
			object oAct = null;
			object oFlds = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				var act = m_LoadAction(svc, a_iActionId, out oPar);
				oAct = act;

				var flds = act.UserFields;
				oFlds = flds;
				if(flds != null)
				{
					int n = flds.Count;
					for(int i = 0; i < n; ++i)
					{
						// Each Field from Item is a separate COM object and is released in the
						// loop, not only through the collection.
						Field fld = flds.Item(i);
						try
						{
							oList.Add(fld.Name + " (" + fld.Size.ToString() + ")");
						}
						finally
						{
							m_Release(fld);
						}
					}
				}
			}
			finally
			{
				m_Release(oFlds);
				m_Release(oAct);
				m_Release(oPar);
				m_Release(oSvc);
			}
			return oList;
		}

		/// <summary>
		/// Zapise zaznam do logu akcie
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		/// <param name="a_logType"></param>
		/// <param name="a_sMessage"></param>
		/// <param name="a_sData"></param>
		public void m_AddLog(string a_sCompanyDb, int a_iActionId, EDocLogType a_logType, string a_sMessage, string a_sData)
		{
			this.m_AddLog(a_sCompanyDb, a_iActionId, a_logType, a_sMessage, a_sData, null);
		}

		/// <summary>
		/// Zapise zaznam do logu akcie a skusi nastavit aj ExportFile na log objekte.
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		/// <param name="a_logType"></param>
		/// <param name="a_sMessage"></param>
		/// <param name="a_sData"></param>
		/// <param name="a_sExportFile"></param>
		/// <returns>true, ak sa ExportFile podarilo nastavit</returns>
		public bool m_AddLogSoSuborom(string a_sCompanyDb, int a_iActionId, EDocLogType a_logType, string a_sMessage, string a_sData, string a_sExportFile)
		{
			return this.m_AddLog(a_sCompanyDb, a_iActionId, a_logType, a_sMessage, a_sData, a_sExportFile);
		}

		private bool m_AddLog(string a_sCompanyDb, int a_iActionId, EDocLogType a_logType, string a_sMessage, string a_sData, string a_sExportFile)
		{
			object oSvc = null;
			object oPar = null;
			object oRet = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				var log = (EcmActionLog)svc.GetDataInterface(ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionLog);
					oPar = log;

				log.ActionID = a_iActionId;
				log.Type = (EcmActionLogTypeEnum)a_logType;
				log.Message = a_sMessage == null ? "" : a_sMessage;
				log.Data = a_sData == null ? "" : a_sData;
				// ExportFile is set before the log is added, so a value that is accepted is saved
				// with the log. A failure here only makes the return value false.
				bool bExportFile = m_SkusExportFile(log, a_sExportFile);
				oRet = svc.AddEcmActionLog(log);
				return bExportFile;
			}
			finally
			{
				m_Release(oRet);
				m_Release(oPar);
				m_Release(oSvc);
			}
		}

		/// <summary>
		/// Skusi nastavit vlastnost ExportFile na log objekte,
		/// najprv cez reflexiu, potom cez late binding.
		/// </summary>
		/// <param name="a_log"></param>
		/// <param name="a_sMeno"></param>
		/// <returns></returns>
		private static bool m_SkusExportFile(object a_log, string a_sMeno)
		{
			if(a_log == null || String.IsNullOrEmpty(a_sMeno))
				return false;

			try
			{
				// The property is looked up at run time because the log interface may not expose
				// ExportFile.
				var pi = a_log.GetType().GetProperty("ExportFile");
				if(pi != null && pi.CanWrite)
				{
					pi.SetValue(a_log, a_sMeno, null);
					return true;
				}
			}
			catch
			{
				// nie je k dispozicii
			}

			// late binding ako poistka
			try
			{
				// This is tried when reflection finds no writable property or throws; it goes
				// through IDispatch on the COM object.
				a_log.GetType().InvokeMember("ExportFile", System.Reflection.BindingFlags.SetProperty, null, a_log, new object[] { a_sMeno });
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Nacita log zaznamy akcie
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_iActionId"></param>
		/// <returns>IList&lt;EDocLog&gt;</returns>
		public IList<EDocLog> m_GetLogs(string a_sCompanyDb, int a_iActionId)
		{
			var oList = new List<EDocLog>();

			object oSvc = null;
			object oPar = null;
			object oAct = null;
			object oList2 = null;

			try
			{
				var svc = m_GetService(a_sCompanyDb, out oSvc);
				var act = m_LoadAction(svc, a_iActionId, out oPar);
				oAct = act;

				EcmActionLogCollection a_oLogCollection;
				try
				{
					// The service reports an action with no logs as a not-found error, so that
					// error gives an empty list.
					a_oLogCollection = svc.GetEcmActionLogList(act);
				}
				catch(COMException cex)
				{
					// ziadne logy sa nepovazuju za chybu, vratime prazdny zoznam
					if(m_IsNotFound(cex))
						return oList;
					throw;
				}

				oList2 = a_oLogCollection;
				int n = a_oLogCollection.Count;
				for(int i = 0; i < n; ++i)
				{
					EcmActionLog log = a_oLogCollection.Item(i);
					try
					{
						oList.Add(new EDocLog
						{
							p_ActionId = log.ActionID
							,p_LogId = log.LogID
							,p_Type = (EDocLogType)log.Type
							,p_Message = log.Message
							,p_Data = log.Data
							,p_LogDate = log.LogDate
						});
					}
					finally
					{
						m_Release(log);
					}
				}
			}
			finally
			{
				m_Release(oList2);
				m_Release(oAct);
				m_Release(oPar);
				m_Release(oSvc);
			}
			return oList;
		}
		#endregion

		// ===========================================================
		//	POMOCNE METODY
		// ===========================================================

		#region Helpery

		/// <summary>
		/// Maximalna dlzka spravy akcie
		/// </summary>
		private const int i_iMessageMaxLen = 254;
		private readonly ISapCompanyProvider _clsCompanyProvider;

		/// <summary>
		/// Konstruktor s poskytovatelom pripojenia na Company
		/// </summary>
		/// <param name="a_clsCompanyProvider"></param>
		public EcmTracker(ISapCompanyProvider a_clsCompanyProvider)
		{
			if(a_clsCompanyProvider == null)
			{
				throw new ArgumentNullException("a_clsCompanyProvider");
			}

			_clsCompanyProvider = a_clsCompanyProvider;
		}

		/// <summary>
		/// Ziska Company pre databazu od providera a z jej CompanyService
		/// vrati ElectronicCommunicationActionsService.
		/// </summary>
		/// <param name="a_sCompanyDb"></param>
		/// <param name="a_oService"></param>
		/// <returns></returns>
		private ElectronicCommunicationActionsService m_GetService(string a_sCompanyDb, out object a_oService)
		{
			var company = _clsCompanyProvider.m_GetCompany(a_sCompanyDb);
			if(company == null)
			{
				throw new InvalidOperationException("ISapCompanyProvider nevratil pripojenu Company pre databazu '" + a_sCompanyDb + "'.");
			}

			CompanyService svcCompany = company.GetCompanyService();
			try
			{
				object oService = svcCompany.GetBusinessService(ServiceTypes.ElectronicCommunicationActionsService);
				a_oService = oService;
				return (ElectronicCommunicationActionsService)oService;
			}
			finally
			{
				// Only the CompanyService wrapper is released here; the business service goes back
				// to the caller through the out parameter.
				m_Release(svcCompany);
			}
		}

		/// <summary>
		/// Nacita akciu podla ActionID
		/// </summary>
		/// <param name="a_svc"></param>
		/// <param name="a_iActionId"></param>
		/// <param name="a_oParams"></param>
		/// <returns></returns>
		private EcmAction m_LoadAction(ElectronicCommunicationActionsService a_svc, int a_iActionId, out object a_oParams)
		{
			var par = (EcmActionParams)a_svc.GetDataInterface(ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionParams);
			a_oParams = par;

			par.ActionID = a_iActionId;
			// An unknown ActionID makes the service throw; the caller's finally still releases the
			// parameters through a_oParams.
			return a_svc.GetEcmAction(par);
		}

		/// <summary>
		/// Prevedie akciu SAP na EDocEntry
		/// </summary>
		/// <param name="a_act"></param>
		/// <returns></returns>
		private static EDocEntry m_ToEntry(EcmAction a_act)
		{
			if(a_act == null)
				return null;

			return new EDocEntry
			{
				p_ActionId = a_act.ActionID
				,p_Protocol = a_act.Protocol
				,p_Type = (EDocEntryType)a_act.Type
				,p_SourceType = a_act.SourceType
				,p_SourceObject = a_act.SourceObject
				,p_Status = (EDocStatus)a_act.Status
				,p_Message = a_act.Message
				,p_ObjectId = a_act.ObjectID
				,p_AssignedId = a_act.AssignedID
				,p_GenerationType = (EDocGenerationType)a_act.GenerationType
				,p_IsRemoved = (a_act.IsRemoved == BoYesNoEnum.tYES)
				,p_IsCanceled = (a_act.IsCanceled == BoYesNoEnum.tYES)
			};
		}

		/// <summary>
		/// Naplni uzivatelske polia hodnotami zo slovnika podla mena pola
		/// </summary>
		/// <param name="a_flds"></param>
		/// <param name="a_dic"></param>
		/// <returns>pocet nastavenych poli</returns>
		private static int m_SetUserFields(Fields a_flds, IDictionary<string, string> a_dic)
		{
			int n = 0;
			if(a_flds == null)
				return n;

			int iFldCount = a_flds.Count;
			for(int i = 0; i < iFldCount; ++i)
			{
				var fld = (Field)a_flds.Item(i);
				try
				{
					string sFldName = fld.Name;
					if(sFldName == null || sFldName.Length == 0)
						continue;

					foreach(var kv in a_dic)
					{
						// A field name is compared with each key ignoring case; the first key that
						// matches sets the field. If two keys differ only in case, which one wins
						// depends on the dictionary's enumeration order.
						if(!String.Equals(sFldName, kv.Key, System.StringComparison.OrdinalIgnoreCase))
							continue;

						string sValue = kv.Value == null ? "" : kv.Value;
						// Size 0 or less means no known limit, so the value is not cut. Example:
						// Size 10 with a 15-character value keeps the first 10.
						if(fld.Size > 0 && sValue.Length > fld.Size)
							sValue = sValue.Substring(0, fld.Size);

						fld.Value = sValue;
						++n;
						break;
					}
				}
				finally
				{
					m_Release(fld);
				}
			}
			return n;
		}

		/// <summary>
		/// Skrati text na i_iMessageMaxLen znakov
		/// </summary>
		/// <param name="a_sValue"></param>
		private static string m_Trim(string a_sValue)
		{
			if(String.IsNullOrEmpty(a_sValue))
				return "";

			if(a_sValue.Length > i_iMessageMaxLen)
				return a_sValue.Substring(0, i_iMessageMaxLen);

			return a_sValue;
		}

		/// <summary>
		/// Rozpozna vynimku, ze service nenasiel ziadny zaznam (-2028)
		/// </summary>
		private static bool m_IsNotFound(COMException a_cex)
		{
			if(a_cex == null)
				return false;

			// Matching on the message text covers cases where the code is wrapped differently in
			// ErrorCode.
			if(a_cex.ErrorCode == -2028)
				return true;

			string sMsg = a_cex.Message == null ? "" : a_cex.Message;
			return sMsg.IndexOf("No matching records", StringComparison.OrdinalIgnoreCase) >= 0
				|| sMsg.IndexOf("-2028", StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		/// Uvolni COM objekt, chyby pri uvolneni sa ignoruju
		/// </summary>
		/// <param name="a_o"></param>
		private static void m_Release(object a_o)
		{
			if(a_o == null || !Marshal.IsComObject(a_o))
				return;

			try
			{
				// Errors while releasing are ignored, so cleanup in a finally block never hides
				// the original exception.
				Marshal.ReleaseComObject(a_o);
			}
			catch
			{
				// ignored
			}
		}
		#endregion
	}
}
