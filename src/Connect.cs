using System;
using System.Runtime.InteropServices;
using Extensibility;
using EnvDTE;
using System.Diagnostics;
using Microsoft.Win32;

namespace DSWatch
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("56B77928-BB44-45F5-BC31-EFFAAF5D1386"), ProgId("DSWatch.Connect")]
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>
		/// Compared with the last two characters of the active document's file name, lowercased, so
		/// "Form1.cs" gives "cs" and "Module1.vb" gives "vb".
		/// </summary>
		private const string LangCSharp = "cs";
		private const string LangVB = "vb";

		private EnvDTE._DTE applicationObject;
		private AddIn addInInstance;
		/// <summary>
		/// Full type names are used as the cast target in the evaluated expressions, e.g.
		/// "((System.Data.DataSet)ds1)" in C#.
		/// </summary>
		private readonly string TypeDataSet = typeof(System.Data.DataSet).FullName;
		private readonly string TypeDataTable = typeof(System.Data.DataTable).FullName;
		private readonly string TypeDataRow = typeof(System.Data.DataRow).FullName;
		/// <summary>
		/// Used as the cast for C# row ids; GetEvaluationExpression turns "int" into "System.Int32"
		/// for VB.
		/// </summary>
		private readonly string TypeInteger = "int";


		public Connect()
		{
		}


		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			applicationObject = (EnvDTE._DTE)application;
			addInInstance = (EnvDTE.AddIn)addInInst;
            // Empty on purpose: AddNamedCommand takes this array by reference and needs a non-null
            // value.
            object[] contextGUIDS = new object[] { };
            Commands commands = applicationObject.Commands;
            Microsoft.VisualStudio.CommandBars._CommandBars commandBars = (Microsoft.VisualStudio.CommandBars._CommandBars)applicationObject.CommandBars;
            // AddNamedCommand throws when the command already exists from an earlier load; the
            // empty catch keeps that from stopping the add-in from loading.
            try
            {
                //Create the command
                EnvDTE.Command watchDatasetCommand = commands.AddNamedCommand(addInInstance, "DSWatchNode", "DataSet Quick Watch", "DataSet Quick Watch", true, 60, ref contextGUIDS, (int)EnvDTE.vsCommandStatus.vsCommandStatusUnsupported + (int)EnvDTE.vsCommandStatus.vsCommandStatusInvisible);
                //Add a control for this command to the Code Window menu
                Microsoft.VisualStudio.CommandBars.CommandBar cmdBarCodeWindow = commandBars["Code Window"];
                // Position 1 places the menu entry at the top of the code window's context menu.
                watchDatasetCommand.AddControl(cmdBarCodeWindow, 1);
            }
            catch (System.Exception)
            {
            }
		}

		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, EnvDTE.vsCommandStatusTextWanted neededText, ref EnvDTE.vsCommandStatus status, ref object commandText)
		{
		  		  
                // The full command name is the ProgId "DSWatch.Connect" followed by the name given
                // to AddNamedCommand.
                if(commandName == "DSWatch.Connect.DSWatchNode" && IsDebugging())
                {
                    // The command is offered only outside design mode, since the selection has to
                    // be evaluated in a live debugger.
                    status = EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
                }
                else
                {
                    // Hidden as well as unsupported, so the entry does not appear in the context
                    // menu at all when not debugging.
                    status = EnvDTE.vsCommandStatus.vsCommandStatusUnsupported | EnvDTE.vsCommandStatus.vsCommandStatusInvisible;
                }			
		}


		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, EnvDTE.vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Every failure, including evaluator exceptions and an unsupported file type, ends in
			// a message box instead of escaping into the host.
			try
			{

                EnvDTE.Debugger debugger = applicationObject.Debugger;
                EnvDTE.Expression value = null;                // the value of the DataSet
                EnvDTE.Expression tableexpr = null;            // the value of the DataTable
                EnvDTE.Expression rowexpr = null;              // the value of the DataRow
                EnvDTE.Expression tableNameexpr = null;        // the name of the DataTable
                EnvDTE.Expression rowIDexpr = null;            // the row id of the DataRow

                string selected;
                string datatable = null;        // the expression for the DataTable
                string datarow = null;          // the expression for the DataRow
                string datarowbytable = null;   // the expression for the DataRow's table name
                string datatablebydataset = null;// the expression for the DataTable's DataSet
                string datarowbydataset = null; // the expression for the DataRow's DataSet
                string dataset = null;          // the expression for the DataSet
                string tablerowid = null;       // the expression for a DataRow's RowID
                string tablename = null;        // the expression for a DataTable's name
                string currentDataSet = null;   // the current DataSet expression
                string xmlexpr;                 // the expression in XML
                string selectedTable = null;    // the name of the selected table
                int selectedRowID = -1;         // the id of the selected row
                string sourceType;

                // get the selection
                EnvDTE.TextSelection ts = (EnvDTE.TextSelection)applicationObject.ActiveDocument.Selection;
                // The raw selected text is spliced into every expression, so it has to be a
                // complete expression the debugger can evaluate in the current frame.
                selected = ts.Text;

                // Determine what code this expression will be evaluated from
                sourceType = applicationObject.ActiveDocument.FullName.Substring(applicationObject.ActiveDocument.FullName.Length - 2).ToLower();


                // build up the different expressions we need to determine
                dataset = GetEvaluationExpression(TypeDataSet, selected, null, sourceType);
                // The cast is tried as DataSet, then DataTable, then DataRow, and the first one
                // that evaluates without error decides how the selection is treated.
                datatable = GetEvaluationExpression(TypeDataTable, selected, null, sourceType);
                datarow = GetEvaluationExpression(TypeDataRow, selected, null, sourceType);
                datarowbytable = GetEvaluationExpression(TypeDataRow, selected, ".Table.TableName", sourceType);
                datarowbydataset = GetEvaluationExpression(TypeDataRow, selected, ".Table.DataSet", sourceType);
                datatablebydataset = GetEvaluationExpression(TypeDataTable, selected, ".DataSet", sourceType);
                tablename = GetEvaluationExpression(TypeDataTable, selected, ".TableName", sourceType);
                currentDataSet = GetEvaluationExpression(TypeDataSet, selected, null, sourceType);

                // find out what the selected expression is
                value = debugger.GetExpression(dataset, true, 500);
                tableexpr = debugger.GetExpression(datatable, true, 500);
                rowexpr = debugger.GetExpression(datarow, true, 500);

                // When the DataSet cast succeeds, currentDataSet already holds the right
                // expression and value is overwritten later by the XML.
                if (ExpressionHasError(value, "{System.Data.DataSet}", selected))
                {
                    if (ExpressionHasError(tableexpr, "{System.Data.DataTable}", selected))
                    {
                        if (ExpressionHasError(rowexpr, "{System.Data.DataRow}", selected))
                        {
                            System.Windows.Forms.MessageBox.Show("This is not a DataSet, DataTable or DataRow!", "DSWatch", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return;
                        }
                        else
                        {
                            // debug this as a DataRow
                            value = debugger.GetExpression(datarowbydataset, true, 500);
                            // The table name is read so the matching tab can be selected in the
                            // window.
                            tableNameexpr = debugger.GetExpression(datarowbytable, true, 500);

                            // in C# the WindowsApplication5.DataSet1.Rows[0]["id"] will return a paricular cell of data
                            // so special work is needed to get at the row's id
                            // first we need to know the language we are using, and then get what we want

                            switch (sourceType)
                            {
                                case LangCSharp:
                                    // In C#, indexing a row with a column returns a single cell,
                                    // so the row id read from the DataRow cast is cast to int.
                                    tablerowid = "(" + TypeInteger + ")" + GetEvaluationExpression(TypeDataRow, selected, ".rowID", sourceType);
                                    break;
                                case LangVB:
                                    tablerowid = GetEvaluationExpression(TypeDataRow, selected, ".rowID", sourceType);
                                    break;                                
                                default :
                                    throw new ApplicationException("C# and VB are the only .NET languages supported");
                            }

                            // rowID is a non-public member of DataRow; this works only because the
                            // debugger evaluator can read non-public members.
                            rowIDexpr = debugger.GetExpression(tablerowid, true, 500);
                            // From here on the row's owning DataSet stands in for the selection,
                            // and its XML is what gets shown.
                            currentDataSet = datarowbydataset;
                        }
                    }
                    else
                    {
                        // debug this as a DataTable
                        value = debugger.GetExpression(datatablebydataset, true, 500);
                        tableNameexpr = debugger.GetExpression(tablename, true, 500);

                        // The table's owning DataSet is shown; a table with no DataSet makes
                        // GetXml fail in the evaluator and lands in the catch.
                        currentDataSet = datatablebydataset;
                    }
                }
				
                // now get the xml from that dataset
                xmlexpr = currentDataSet + ".GetXml()";

                DatasetWatchFrm dsform = new DatasetWatchFrm();

                value = debugger.GetExpression(xmlexpr, true, 500);

                if (tableNameexpr != null)
                {
                    if (!ExpressionHasError(tableNameexpr, null, selected))
                    {
                        // The evaluator shows strings in quotes, e.g. "\"Orders\"" becomes
                        // "Orders".
                        selectedTable = tableNameexpr.Value.Replace("\"", string.Empty);
                    }
                }

                if (rowIDexpr != null)
                {
                    if (!ExpressionHasError(rowIDexpr, null, selected))
                    {
                        // Converted to a 0-based grid row, so rowID 1 selects grid row 0; -1 means
                        // no row is selected.
                        selectedRowID = int.Parse(rowIDexpr.Value) - 1;
                    }
                }
				
                dsform.BuildXml(value.Value, selectedTable, selectedRowID);
                dsform.Show();
			}
			catch (System.Exception ex)
			{
                System.Windows.Forms.MessageBox.Show(ex.Message, "DSWatch", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}


        private bool IsDebugging()
        {
            EnvDTE.Debugger debugger = applicationObject.Debugger;
            if (debugger == null)
            {
                return false;
            }

            // Break mode and run mode both count as debugging; only design mode is excluded.
            return (debugger.CurrentMode != EnvDTE.dbgDebugMode.dbgDesignMode);
        }
        
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}
		
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}
		
		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}
		
		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}

        /// <summary>
        /// Returns true when the expression failed or its value is not the expected type. With a
        /// null type, only an evaluator error counts.
        /// </summary>
        private bool ExpressionHasError(EnvDTE.Expression expr, string type, string originalContext)
        {
            EnvDTE.Debugger debugger = applicationObject.Debugger;
            if (type != null)
            {
                //examples of value format:
                //							{System.Data.DataRow}				// when the original type is DataRow
                //							{System.Data.DataTable}				// when the original type is DataTable
                //							"error: Object reference not set to an instance of an object."
                //							"{System.Windows.Forms.Daa"			// when it truncates it due to length for an automatic variable
                if (expr.Value.IndexOf("error:") > -1)
                {
                    return true;
                }

                // The value also differs when the evaluator truncates a long type name, and that
                // case also goes to the base-type check.
                if (expr.Value != type)
                {
                    // a derived (typed) class shows its own name, so compare its base type instead
                    EnvDTE.Expression baseTypeExpr = debugger.GetExpression(originalContext + ".GetType().BaseType.Name", true, 500);
                    string baseTypeName = baseTypeExpr.Value.Replace("\"", string.Empty);
                    // "{System.Data.DataSet}" gives "DataSet", matching the unquoted result of the
                    // BaseType.Name evaluation.
                    string typeName = type.Substring(type.LastIndexOf(".") + 1).Replace("}", string.Empty);
                    // Only the direct base type is compared, so a class two levels below DataSet
                    // is reported as a mismatch.
                    return baseTypeName != typeName;
                }

                return false;
            }
            else
            {
                // the passed in object was a complete mess, no idea what it was or how to 
                // describe it, or what language it is in

                //examples of value format:
                //							"error: Object reference not set to an instance of an object."
                //							"{{Count = 2}}"										
                return expr.Value.IndexOf("error:") > -1;
            }
        }


        // CSharp or VB evaluation expression
        private string GetEvaluationExpression(string type, object selectedObject, string propOrMethod, string SourceType)
		{
			switch (SourceType)
			{
				case LangCSharp:
					// C# cast in parentheses with the member appended, e.g. "((System.Data.DataTable)t).DataSet".
					return "((" + type+ ")" + selectedObject + ")" + propOrMethod;
				case LangVB:
					if (type == TypeInteger) 
					{
						type = "System.Int32";
					}
					// VB form, e.g. "ctype(t, System.Data.DataTable).DataSet".
					return "ctype(" + selectedObject + ", " + type+ ")" + propOrMethod;
				default :
					throw new ApplicationException("Invalid Source Type : Expected 'cs' or 'vb'");
			}
		}
	}

}
