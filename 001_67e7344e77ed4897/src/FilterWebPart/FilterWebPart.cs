/*
 * Renders a SharePoint web part that filters list view web parts on the same page by rewriting the
 * CAML query stored in their ListViewXml. Each filter field is read from the per-user
 * FilterFieldsXml, which names a field, a source list view web part and an input mode. The mode is
 * either free text, matched with Contains, or a multi-select list of values, matched with Eq and
 * joined by Or. CreateChildControls builds the controls, and OnPreRender refreshes them unless a
 * filter was applied in the same request. ApplyFilter then merges the new condition into the
 * target view's Where clause, either replacing it or combining it with And.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using FilterWebPart;
using FilterWebPart.Licensing;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;
using License = FilterWebPart.Licensing.License;


namespace FilterWebPart
{
	/// <summary>
	/// Web Part that filters list view web parts by field values
	/// </summary>
	[Guid("a98e1292-19bc-4bd1-9b0f-bd34d6288a30")]
	public class FilterWebPart : WebPart, IWebPartParameters
	{

		/// <summary>
		/// Set by HandleException; once true, CreateChildControls and OnPreRender skip all work so
		/// the error message stays the only content.
		/// </summary>
		private bool error = false;

		/// <summary>
		/// Filter fields information in XML format
		/// </summary>
		[WebBrowsable(false), Personalizable(PersonalizationScope.User)]
		public string FilterFieldsXml
		{
			// Raw XML that FilterField.GetListFromXml parses into the entries shown in the field
			// drop-down; it is stored per user.
			get
			{
				return filterFieldsXml;
			}
			set
			{
				filterFieldsXml = value;
			}
		}

		[WebBrowsable(false), Personalizable(PersonalizationScope.User)]
		public bool ShowAllListViewWebPart
		{
			get 
			{
				return showAllListViewWebPart;
			}
			set
			{
				showAllListViewWebPart = value;
			}
		}

		/// <summary>
		/// Shows apply filter button
		/// </summary>
		[WebBrowsable(false), Personalizable(PersonalizationScope.User)]
		public bool ShowApplyButton
		{
			get 
			{
				return showApplyButton;
			}
			set
			{
				showApplyButton = value;
			}
		}

		/// <summary>
		/// Shows clear filter button
		/// </summary>
		[WebBrowsable(false), Personalizable(PersonalizationScope.User)]
		public bool ShowClearButton
		{
			get 
			{
				return showClearButton;
			}
			set
			{
				showClearButton = value;
			}
		}

		/// <summary>
		/// Overrides original filter of ListView instead of seting own web part filter
		/// </summary>
		[WebBrowsable(false), Personalizable(PersonalizationScope.User)]
		public bool OverrideOriginalFilter
		{
			// When true, ApplyFilter replaces the view's existing Where content; when false, it
			// wraps the old and new conditions in an And.
			get
			{
				return overrideOriginalFilter;
			}
			set
			{
				overrideOriginalFilter = value;
			}
		}

		/// <summary>
		/// Checks if the license of the current site is for Trial Mode
		/// </summary>
		private bool IsTrial
		{
			get
			{
				// With no context site the part is treated as a trial, so the trial banner is
				// shown.
				SPSite site = SPControl.GetContextSite(HttpContext.Current) as SPSite;
				if (site != null)
					return License.IsTrial(site.HostName);
				return true;
			}
		}

		/// <summary>
		/// Checks if trial expired
		/// </summary>
		private bool IsTrialExpired
		{
			get
			{
				return License.IsTrialExpired;
			}
		}
		
		/// <summary>
		/// Used for FilterFieldsXml in custom property pane
		/// </summary>
		private string filterFieldsXml;

		/// <summary>
		/// These options default to true. isApplyFilter is reset with each new instance and marks a
		/// request in which ApplyFilter ran.
		/// </summary>
		private bool showAllListViewWebPart = true;
		private bool showApplyButton = true;
		private bool showClearButton = true;
		private bool overrideOriginalFilter = true;
		private bool isApplyFilter = false;
	

		/// <summary>
		/// Creates the child components of the web part.
		/// </summary>
		protected override void CreateChildControls()
		{
			if (!error)
			{
				try
				{
					// The trial label is added first so it sits above the filter controls; its
					// text depends on whether the trial has expired.
					if (IsTrial)
						if (!IsTrialExpired)
							this.Controls.Add(CreateTrialControl(false));
						else
							this.Controls.Add(CreateTrialControl(true));
					// This is equivalent to "not an expired trial": full licenses and running
					// trials both get the filter UI.
					if (!IsTrial || (IsTrial && !IsTrialExpired))
					{
						this.Controls.Add(CreateFilterControl());
						this.Controls.Add(CreateButtonsControl());
						// InitFilterControl needs filterFields, filterText and filterList, so it
						// must run after both Create calls.
						InitFilterControl();
						// The script embeds filterList.ClientID, so the list must already be in
						// the control tree.
						AddJQueryScript();
					}
				}
				catch (Exception exception)
				{
					HandleException(exception);
				}
			}
		}
		
		/// <summary>
		/// On pre render event handler
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			if (!error)
			{
				try
				{
					if (!IsTrial || (IsTrial && !IsTrialExpired))
					{
						// These cells exist only when CreateChildControls took the non-expired
						// path, which is why the same license condition guards this block.
						applyFilterCell.Visible = ShowApplyButton;
						clearFilterCell.Visible = ShowClearButton;
					
						// InitFilterControl calls UpdateFilterList, which clears and rebuilds the
						// list items and so drops the posted selection. Skipping it after
						// ApplyFilter keeps the values the user just picked visible.
						if (!isApplyFilter)
						{
							InitFilterControl();
						}
					}
				}
				catch (Exception exception)
				{
					HandleException(exception);
				}
			}
		}
		
		/// <summary>
		/// Creates Trail control
		/// </summary>
		/// <returns>The table within label. If trial expired - displays another message</returns>
		private Table CreateTrialControl(bool expired)
		{
			Table table = new Table();
			table.CellPadding = 0;
			table.CellSpacing = 0;
			table.Width = new Unit(100, UnitType.Percentage);
			
			TableRow row = new TableRow();
		
			TableCell cell = new TableCell();
			
				Label label = new Label();
				label.Text = expired ? "Trial period expired" : "Trial period";
				label.Style[HtmlTextWriterStyle.Color] = expired ? "red" : "blue"; 
				cell.Controls.Add(label);
			
			row.Cells.Add(cell);
			
			table.Rows.Add(row);
			
			return table;
		}
		
		/// <summary>
		/// Text boxes for filter input 
		/// </summary>
		private DropDownList filterFields;
		/// <summary>
		/// Only one of these two inputs is visible at a time; InitFilterControl picks one from the
		/// selected field's IsDropDownList attribute.
		/// </summary>
		private TextBox filterText;
		private ListBox filterList;

		/// <summary>
		/// Creates filter input table
		/// </summary>
		/// <returns>The table with filter input controls</returns>
		private Table CreateFilterControl()
		{
			Table table = new Table();
			table.CellPadding = 0;
			table.CellSpacing = 0;
			table.Width = new Unit(100, UnitType.Percentage);
			
			TableRow row = new TableRow();

			TableCell cell = new TableCell();
			#region Filter Fields
			filterFields = new DropDownList();
			filterFields.Width = new Unit(100, UnitType.Pixel);
			filterFields.EnableViewState = true;
			filterFields.CssClass = "UserInput";
			// Changing the field posts back, and OnPreRender then switches between the text box
			// and the value list for the newly selected field.
			filterFields.AutoPostBack = true;
			cell.Controls.Add(filterFields);
			row.Cells.Add(cell);
			#endregion
			#region Filter
			cell = new TableCell();
			cell.Width = new Unit(100, UnitType.Percentage);

			filterText = new TextBox();
			filterText.Visible = true;
			filterText.Width = new Unit(100, UnitType.Percentage);
			filterText.CssClass = "UserInput";
			// With AutoPostBack and this handler, editing the text and leaving the box applies the
			// filter without pressing Apply.
			filterText.AutoPostBack = true;
			filterText.TextChanged += (sender, e) => ApplyFilter();
			cell.Controls.Add(filterText);

			filterList = new ListBox();
			// The list starts hidden and is shown only for fields whose mode is drop-down.
			filterList.Visible = false;
			filterList.Width = new Unit(100, UnitType.Percentage);
			filterList.CssClass = "UserInput";
			filterList.SelectionMode = ListSelectionMode.Multiple;
			cell.Controls.Add(filterList);

			row.Cells.Add(cell);
			#endregion
			
			table.Rows.Add(row);

			return table;
		}

		/// <summary>
		/// Apply and Clear filter links
		/// </summary>
		private TableCell applyFilterCell;
		private TableCell clearFilterCell;

		/// <summary>
		/// Creates buttons table
		/// </summary>
		/// <returns>The table with filter buttons</returns>
		private Table CreateButtonsControl()
		{
			Table table = new Table();
			table.CellPadding = 0;
			table.CellSpacing = 0;
			table.Width = new Unit(100, UnitType.Percentage);
			
			#region Spacer
			TableRow row = new TableRow();

			TableCell cell = new TableCell();
			cell.CssClass = "ms-partline";
			cell.ColumnSpan = 2;
			Image image = new Image();
			image.ImageUrl = "/_layouts/images/blank.gif";
			image.Width = new Unit(1, UnitType.Pixel);
			image.Height = new Unit(1, UnitType.Pixel);
			cell.Controls.Add(image);

			row.Cells.Add(cell);

			table.Rows.Add(row);
			#endregion

			#region Apply / Clear Filter
			row = new TableRow();

			#region Apply Filter
			applyFilterCell = new TableCell();
			applyFilterCell.CssClass = "ms-addnew";
			// Unit(100) with no type is 100 pixels, unlike the percentage widths used elsewhere.
			applyFilterCell.Width = new Unit(100);
			applyFilterCell.Style[HtmlTextWriterStyle.PaddingTop] = "3 px";
			applyFilterCell.Style[HtmlTextWriterStyle.PaddingBottom] = "3 px";

			image = new Image();
			image.ImageUrl = "/_layouts/images/rect.gif";
			applyFilterCell.Controls.Add(image);

			Literal literal = new Literal();
			literal.Text = " ";
			applyFilterCell.Controls.Add(literal);

			LinkButton applyFilterButton = new LinkButton();
			applyFilterButton.Text = "Apply filter";
			applyFilterButton.CssClass = "ms-addnew";
			applyFilterButton.Click += (sender, e) => ApplyFilter();
			applyFilterCell.Controls.Add(applyFilterButton);

			row.Cells.Add(applyFilterCell);
			#endregion
			
			#region Clear Filter
			clearFilterCell = new TableCell();
			clearFilterCell.CssClass = "ms-addnew";
			clearFilterCell.Style[HtmlTextWriterStyle.PaddingTop] = "3 px";
			clearFilterCell.Style[HtmlTextWriterStyle.PaddingBottom] = "3 px";

			image = new Image();
			image.ImageUrl = "/_layouts/images/rect.gif";
			clearFilterCell.Controls.Add(image);

			literal = new Literal();
			literal.Text = " ";
			clearFilterCell.Controls.Add(literal);

			LinkButton clearFilterButton = new LinkButton();
			clearFilterButton.Text = "Clear filter";
			clearFilterButton.CssClass = "ms-addnew";
			clearFilterButton.Click += (sender, e) => ClearFilter();
			clearFilterCell.Controls.Add(clearFilterButton);

			row.Cells.Add(clearFilterCell);
			#endregion
			
			table.Rows.Add(row);
			#endregion
			
			return table;
		}

		/// <summary>
		/// Updates filter fields combo box
		/// </summary>
		private void UpdateFilterFields()
		{
			// The index is read before the items are cleared, so the user's choice survives the
			// rebuild as long as the field count has not shrunk below it.
			int selectedIndex = filterFields.SelectedIndex;

			filterFields.Items.Clear();

			List<FilterField> fields = FilterField.GetListFromXml(FilterFieldsXml);

			// These attribute keys must match, character for character, the keys read in
			// UpdateFilterList, ApplyFilter and InitFilterControl.
			const string InteranlNameFieldKey = "InteranlNameField";
			const string SourceWebPartIdKey = "SourceWebPartId";
			const string IsDropDownListKey = "IsDropDownList";
			foreach (FilterField field in fields)
			{
				ListItem item = new ListItem();
				item.Text = field.TitleField;				
				// The value joins name, web part ID and mode, e.g. "Title" + "g_1" + "True" gives
				// "Titleg_1True", so the same field bound to two web parts or two modes gets
				// distinct values. The attributes below keep the parts separate for lookup.
				item.Value = field.InternalNameField + field.SourceWebPartId + field.UseDropDownList;
				item.Attributes.Add(InteranlNameFieldKey, field.InternalNameField);
				item.Attributes.Add(SourceWebPartIdKey, field.SourceWebPartId);
				item.Attributes.Add(IsDropDownListKey, field.UseDropDownList.ToString());
				filterFields.Items.Add(item);
			}

			// Clamping keeps a valid index when fields were removed. For example, a saved index of
			// 3 with only 2 fields selects index 1. With no fields the result is -1, which leaves
			// no item selected.
			filterFields.SelectedIndex = ( selectedIndex < filterFields.Items.Count ) ? selectedIndex : filterFields.Items.Count - 1;
		}

		/// <summary>
		/// Updates filter list
		/// </summary>
		private void UpdateFilterList()
		{
			const string SourceWebPartIdKey = "SourceWebPartId";
			const string InteranlNameFieldKey = "InteranlNameField";

			// This assumes a selected item exists; InitFilterControl calls it only after checking
			// SelectedItem.
			string sourceWebPartId = filterFields.SelectedItem.Attributes[SourceWebPartIdKey];

			ListViewWebPart listViewWebPart = GetWebPartById(sourceWebPartId) as ListViewWebPart;

			if (listViewWebPart != null)
			{
				string internalNameField = filterFields.SelectedItem.Attributes[InteranlNameFieldKey];

				filterList.Items.Clear();

				SPWeb context = SPControl.GetContextWeb(this.Context);
				
				// The view's ListName is parsed as a GUID to look up the list in the current web.
				SPList list = context.Lists[new Guid(listViewWebPart.ListName)];

				SPField field = list.Fields.GetFieldByInternalName(internalNameField);
				
				// Choice fields list their defined choices, including ones no item uses. Other
				// fields list the distinct values actually present in the list's items.
				if (field is SPFieldChoice)
				{
					foreach (string choice in ((SPFieldMultiChoice) field).Choices)
					{
						filterList.Items.Add(choice);
					}
				}
				else
				{
					foreach (SPListItem item in list.Items)
					{
						// Items with no value for the field are skipped, so an empty value never
						// appears as an option.
						if (item[internalNameField] == null) continue;
						string value = item[internalNameField].ToString();

						bool exists = false;
						// This linear duplicate check is case-insensitive, so "Red" and "red"
						// become one entry, keeping the first casing seen.
						foreach (ListItem i in filterList.Items)
						{
							if (i.Value.Equals(value, StringComparison.OrdinalIgnoreCase))
							{
								exists = true;
								break;
							}
						}
						
						if (!exists)
						{
							filterList.Items.Add(value);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Adds JQuery script
		/// </summary>
		private void AddJQueryScript()
		{
			string jqueryScript = String.Format(
@"<script type='text/javascript' src='/_layouts/JQUERY/jquery-1.3.2.js'></script>
<script type='text/javascript' src='/_layouts/JQUERY/jquery.bgiframe.min.js'></script>
<script type='text/javascript' src='/_layouts/JQUERY/jquery.multiSelect.js'></script>
<link rel='stylesheet' type='text/css' href='/_layouts/JQUERY/jquery.multiSelect.css' />

<script type='text/javascript'>
    $(document).ready( function() {{
        $('#{0}').multiSelect({{
            selectAll: true,
            noneSelected: '',
            oneOrMoreSelected: '*'
        }});
    }});
</script>
", filterList.ClientID);

			ClientScriptManager cs = Page.ClientScript;
			// The script is registered once per page under a key tied to this type; later calls in
			// the same request add nothing.
			if(!cs.IsStartupScriptRegistered(typeof(FilterWebPart), "JQueryScript"))
				cs.RegisterStartupScript(typeof(FilterWebPart), "JQueryScript", jqueryScript);
		}

		/// <summary>
		/// Applies filter
		/// </summary>
		private void ApplyFilter()
		{
			// Read by OnPreRender to avoid rebuilding the value list and losing the selection.
			isApplyFilter = true;
			
			// This refreshes the field items so SelectedItem reflects the current FilterFieldsXml
			// before its attributes are read.
			UpdateFilterFields();
			
			bool useDropDownList = false;
			string internalNameField = string.Empty;
			
			if (filterFields.SelectedItem != null)
			{
				const string IsDropDownListKey = "IsDropDownList";
				const string InteranlNameFieldKey = "InteranlNameField";
				
				// If no field is selected, useDropDownList stays false and internalNameField stays
				// empty, so only the text branch can build a query.
				useDropDownList = bool.Parse(filterFields.SelectedItem.Attributes[IsDropDownListKey]);
				internalNameField = filterFields.SelectedItem.Attributes[InteranlNameFieldKey];
			}
			
			SPQuery query = new SPQuery();
			
			if (useDropDownList)
			{
				int[] selectedIndices = filterList.GetSelectedIndices();		
				
				// With nothing selected, query.Query stays empty and the view is left unchanged.
				if (selectedIndices.Length > 0)
				{
				query.Query = String.Format(
@"<Eq>
    <FieldRef Name='{0}' />
    <Value Type='Text'>{1}</Value>
</Eq>
", internalNameField, SecurityElement.Escape(filterList.Items[selectedIndices[0]].Value));
			    }

			    for (int i = 1; i < selectedIndices.Length; ++i)
			    {
				    string subQuery = String.Format(
@"<Eq>
    <FieldRef Name='{0}' />
    <Value Type='Text'>{1}</Value>
</Eq>
", internalNameField, SecurityElement.Escape(filterList.Items[selectedIndices[i]].Value));

				    // Each extra value wraps the query so far in a new Or with two children.
				    // Selections A, B, C give <Or><Or>EqA EqB</Or>EqC</Or>, matching CAML's rule
				    // that Or takes exactly two conditions.
				    query.Query = "<Or>" + query.Query + subQuery + "</Or>";
			    }
			}
			else
			{
				if (!String.IsNullOrEmpty(filterText.Text))
				{
					// Text mode uses Contains, so the typed text matches anywhere in the field
					// value rather than requiring equality.
					query.Query = String.Format(
@"<Contains>
    <FieldRef Name='{0}' />
    <Value Type='Text'>{1}</Value>
</Contains>
", internalNameField, SecurityElement.Escape(filterText.Text)); 
				}
			}
			
			// An empty query means no filter input, so the target view's XML is not touched.
			if (!String.IsNullOrEmpty(query.Query))
			{
				if (filterFields.SelectedItem != null)
				{
					const string SourceWebPartIdKey = "SourceWebPartId";
					
					string sourceWebPartId = filterFields.SelectedItem.Attributes[SourceWebPartIdKey];
			
					ListViewWebPart listViewWebPart = GetWebPartById(sourceWebPartId) as ListViewWebPart;

					if (listViewWebPart != null)
					{
						XmlDocument xmlDocument = new XmlDocument();
						xmlDocument.LoadXml(listViewWebPart.ListViewXml);

						// The view's CAML is edited in place: the first Query element is located
						// and its Where clause is replaced, extended or added.
						XmlNode queryNode = xmlDocument.SelectSingleNode(".//Query");

						XmlNode whereNode = queryNode.SelectSingleNode(".//Where");
						if (whereNode != null)
						{
							if (OverrideOriginalFilter)
							{
								whereNode.InnerXml = query.Query;
							}
							else
							{
								// The old Where content and the new condition become the two
								// children of an And, so both must match.
								whereNode.InnerXml = "<And>" + whereNode.InnerXml + query.Query + "</And>";
							}
						}
						else
						{
							queryNode.InnerXml += "<Where>" + query.Query + "</Where>";
						}

						// Writing the XML back is what changes the rows the list view shows; the
						// edits above affect only the local XmlDocument.
						listViewWebPart.ListViewXml = xmlDocument.InnerXml;
					}
				}
			}
		}
		
		/// <summary>
		/// Initializes filter control
		/// </summary>
		private void InitFilterControl()
		{
			UpdateFilterFields();
						
			if (filterFields.SelectedItem != null)
			{
				const string IsDropDownListKey = "IsDropDownList";
				
				bool useDropDownList;
				if (bool.TryParse(filterFields.SelectedItem.Attributes[IsDropDownListKey], out useDropDownList))
				{
					if (useDropDownList)
					{
						filterText.Visible = false;
						filterList.Visible = true;
						UpdateFilterList();
					}
					else
					{
						filterList.Visible = false;
						filterText.Visible = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Clears filter
		/// </summary>
		private void ClearFilter()
		{
			// This resets only the inputs; the target view's ListViewXml keeps whatever
			// ApplyFilter last wrote.
			filterText.Text = string.Empty;
			filterList.ClearSelection();
		}

		/// <summary>
		/// Handles exception
		/// </summary>
		private void HandleException(Exception ex)
		{
			error = true;
			
			// All child controls are removed, so the page shows only the exception message in
			// place of the filter UI.
			this.Controls.Clear();
			this.Controls.Add(new LiteralControl(ex.Message));
		}

		/// <summary>
		/// Gets web part by Id
		/// </summary>
		public WebPart GetWebPartById(string id)
		{
			// This returns null when the page's manager is not an SPWebPartManager or no web part
			// has that ID. The ID comparison is ordinal and case-sensitive.
			SPWebPartManager manager = WebPartManager as SPWebPartManager;

			if (manager != null)
			{
				foreach (WebPart webPart in manager.WebParts)
				{
					if (webPart.ID.Equals(id))
					{
						return webPart;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets all list view web parts
		/// </summary>
		public WebPart[] GetAllListViewWebParts()
		{
			// An empty array is returned when the manager is unavailable or the page has no list
			// view web parts.
			List<WebPart> webParts = new List<WebPart>();

			SPWebPartManager manager = WebPartManager as SPWebPartManager;

			if (manager != null)
			{
				foreach (WebPart webPart in manager.WebParts)
				{
					if (webPart is ListViewWebPart)
					{
						webParts.Add(webPart);
					}
				}
			}

			return webParts.ToArray();
		}

		/// <summary>
		/// Gets consumer web parts
		/// </summary>
		public WebPart[] GetConsumerWebParts()
		{
			List<WebPart> consumerWebParts = new List<WebPart>();

			SPWebPartManager manager = WebPartManager as SPWebPartManager;

			if (manager != null)
			{
				foreach (SPWebPartConnection connection in manager.SPWebPartConnections)
				{
					// Reference comparison: only connections whose provider is this very instance
					// are collected.
					if (connection.Provider == this)
					{
						consumerWebParts.Add(connection.Consumer);
					}
				}
			}

			return consumerWebParts.ToArray();
		}

		#region IWebPartParameters Members

		#region Provider implementation
		
		/// <summary>
		/// Exposes this part as a "Filter" parameters provider; the part itself serves as the
		/// interface.
		/// </summary>
		[ConnectionProvider("Filter")]
		public IWebPartParameters ConnectionInterface()
		{
			return this;
		}

		#region IWebPartParameters implementation
		
		public void GetParametersData(ParametersCallback callback)
		{
			// Consumers always receive an empty table, so no parameter values pass through the
			// connection; filtering happens through ListViewXml instead.
			callback(new Hashtable());
		}

		#endregion IWebPartParameters implementation
		#endregion Provider implementation

		#region Consumer implementation
		/// <summary>
		/// Holds whatever schema the connection framework last passed to SetConsumerSchema; it is
		/// null until that call.
		/// </summary>
		PropertyDescriptorCollection consumerSchema;

		public PropertyDescriptorCollection Schema
		{
			get
			{
				return consumerSchema;
			}
		}

		public void SetConsumerSchema(PropertyDescriptorCollection schema)
		{
			consumerSchema = schema;
		}
		#endregion Consumer implementation
		#endregion IWebPartParameters Members
		
		#region Additional editor parts
		
		/// <summary>
		/// Creates and returns an array of custom controls to be used by the property pane.
		/// </summary>
		/// <returns>Array of controls</returns>
		public override EditorPartCollection CreateEditorParts()
		{
			List<EditorPart> editorParts = new List<EditorPart>();

			//Filter fields editor part
			FieldsEditorPart filterFieldsEditorPart = new FieldsEditorPart();
			// The editor part's ID is derived from this part's ID so that each instance on a page
			// gets a distinct editor ID.
			filterFieldsEditorPart.ID = this.ID + "_FilterFieldsEditorPart";
			editorParts.Add(filterFieldsEditorPart);

			EditorPartCollection baseEditorParts = base.CreateEditorParts();
			// The custom editor is combined with the base editor parts, so the standard property
			// pane sections remain available.
			EditorPartCollection editorPartCollection = new EditorPartCollection(baseEditorParts, editorParts);

			return editorPartCollection;
		}

		#endregion Additional editor parts
		
	}
}
