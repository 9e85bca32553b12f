/*
 * Builds the editing panel for a FilterWebPart and moves its settings between the panel and the
 * web part. SyncChanges copies the part's flags and filter-field XML into the controls, rebinds
 * the grid and refills the source web part and field lists. ApplyChanges copies the controls back.
 * The filter-field list is kept as XML text in a hidden text box: the Add and delete handlers each
 * parse that text into FilterField objects, change the list, write it back and rebind the grid, so
 * that text is the state they share. Choosing a source web part reloads the field list from that
 * part's list view.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;




namespace FilterWebPart
{
    /// <summary>
    /// Most methods cast WebPartToEdit to FilterWebPart and skip their web-part work when the cast
    /// yields null; the row-deleting handler works only on the hidden XML text.
    /// </summary>
    class FieldsEditorPart : EditorPart
    {
        /// <summary>
        /// Holds the serialized filter-field list that Add and delete rewrite and ApplyChanges
        /// stores as FilterFieldsXml. Its row is hidden, so the user never edits it directly.
        /// </summary>
        TextBox filterFieldsXML;
        /// <summary>
        /// Chooses which web parts fill the source list: every list-view web part when checked,
        /// otherwise the part's consumer web parts.
        /// </summary>
        CheckBox showAllListViewWebPart;
        /// <summary>
        /// Source web parts, with the title as text and the web part ID as value; its selected
        /// value decides which fields are loaded into the fields list.
        /// </summary>
        DropDownList webParts;
        /// <summary>
        /// Stays hidden until Add finds an existing entry with the same key, and is hidden again by
        /// the next Add that succeeds.
        /// </summary>
        Label error;
        /// <summary>
        /// Fields of the selected part's view, with the field title as text and an internal name as
        /// value; that value is stored as InternalNameField and is part of the duplicate key.
        /// </summary>
        DropDownList fields;
        /// <summary>
        /// Also part of the duplicate key, so the same field can be added once as a drop-down and
        /// once without it.
        /// </summary>
        CheckBox isDropDown;
        Button addButton;
        GridView gridViewFilterFields;
        CheckBox showApplyButton;
        CheckBox showClearButton;
        CheckBox overrideOriginalFilter;

        /// <summary>
        /// Builds the whole control tree. ApplyChanges and SyncChanges call EnsureChildControls
        /// first, because every field below is assigned only while this runs.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Add(GetToolPanel());
        }

        /// <summary>
        /// Stacks the sections in a fixed order (hidden XML, source web part, fields, grid, other
        /// options), with a dotted separator row between each pair.
        /// </summary>
        private Control GetToolPanel()
        {
            Panel panel = new Panel();
            panel.CssClass = "ms-ToolPartSpasing";

            Table table = new Table();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Style[HtmlTextWriterStyle.BorderCollapse] = "collapse";
            table.Attributes.Add("width", "100%");
            table.Rows.Add(CreateFilterFieldsControl());
            table.Rows.Add(CreateSeparator());
            table.Rows.Add(CreateUseCustomWebPartControl());
            table.Rows.Add(CreateSeparator());
            table.Rows.Add(CreateFieldsControl());
            table.Rows.Add(CreateSeparator());
            table.Rows.Add(CreateGridViewFilterFieldsControl());
            table.Rows.Add(CreateSeparator());
            table.Rows.Add(CreateOtherControl());

            panel.Controls.Add(table);
            return panel;
        }


        private TableRow CreateFilterFieldsControl()
        {
            TableRow tableRow = new TableRow();
            // Hidden so the raw XML is not shown; the text box still exists and is read and
            // written by the handlers.
            tableRow.Visible = false;
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Filter fields Xml:</b></div>"));
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));
            filterFieldsXML = new TextBox();
            filterFieldsXML.CssClass = "UserInput";
            filterFieldsXML.Style[HtmlTextWriterStyle.Width] = "100%";
            cell.Controls.Add(filterFieldsXML);
            cell.Controls.Add(new LiteralControl("</nobr></div></div>"));
            tableRow.Cells.Add(cell);
            return tableRow;
        }

        private TableRow CreateUseCustomWebPartControl()
        {
            TableRow tableRow = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Use custom web part as the source:</b></div>"));
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));

            Table table = new Table();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Style[HtmlTextWriterStyle.BorderCollapse] = "collapse";
            table.Attributes.Add("width", "100%");
            TableRow headerTableRow = new TableRow();
            TableCell headerTableCell = new TableCell();
            showAllListViewWebPart = new CheckBox();
            // Posts back on every toggle so the CheckedChanged handler can reload the source web
            // part list straight away.
            showAllListViewWebPart.AutoPostBack = true;
            showAllListViewWebPart.CheckedChanged += new EventHandler(showAllListViewWebPart_CheckedChanged);
            showAllListViewWebPart.Text = "Show all ListView Web Part";
            showAllListViewWebPart.CssClass = "UserInput";
            showAllListViewWebPart.Style[HtmlTextWriterStyle.Width] = "100%";
            headerTableCell.Controls.Add(showAllListViewWebPart);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);
            headerTableRow = new TableRow();
            headerTableCell = new TableCell();
            webParts = new DropDownList();
            // Posts back on every selection so the fields list is reloaded for the newly chosen
            // web part.
            webParts.AutoPostBack = true;
            webParts.SelectedIndexChanged += new EventHandler(webParts_SelectedIndexChanged);
            webParts.CssClass = "UserInput";
            headerTableCell.Controls.Add(webParts);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);

            cell.Controls.Add(table);
            cell.Controls.Add(new LiteralControl("</nobr></div></div>"));
            tableRow.Cells.Add(cell);
            return tableRow;
        }        

        private TableRow CreateFieldsControl()
        {
            TableRow tableRow = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Fields:</b></div>"));
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));

            Table table = new Table();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Style[HtmlTextWriterStyle.BorderCollapse] = "collapse";
            table.Attributes.Add("width", "100%");
            TableRow headerTableRow = new TableRow();
            TableCell headerTableCell = new TableCell();
            // Created hidden with a fixed message; only addButton_Click changes its visibility.
            error = new Label();
            error.Visible = false;
            error.Text = "The field with such parameters has been already added";
            error.Style[HtmlTextWriterStyle.Color] = "red";
            headerTableCell.Controls.Add(error);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);
            headerTableRow = new TableRow();
            headerTableCell = new TableCell();
            fields = new DropDownList();
            fields.CssClass = "UserInput";
            headerTableCell.Controls.Add(fields);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);
            headerTableRow = new TableRow();
            headerTableCell = new TableCell();
            isDropDown = new CheckBox();
            isDropDown.Text = "Use Drop-Down List";
            isDropDown.CssClass = "UserInput";
            headerTableCell.Controls.Add(isDropDown);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);
            headerTableRow = new TableRow();
            headerTableCell = new TableCell();
            addButton = new Button();
            addButton.Text = "Add";
            addButton.CssClass = "UserInput";
            addButton.Style[HtmlTextWriterStyle.Width] = "20%";
            // Add reads the current web part, field and drop-down choices and appends a new entry
            // to the XML list unless an equal entry already exists.
            addButton.Click += new EventHandler(addButton_Click);
            headerTableCell.Controls.Add(addButton);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);

            cell.Controls.Add(table);
            cell.Controls.Add(new LiteralControl("</nobr></div></div>"));
            tableRow.Cells.Add(cell);
            return tableRow;
        }


        private TableRow CreateGridViewFilterFieldsControl()
        {
            TableRow tableRow = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Filter fields:</b></div>"));
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));

            gridViewFilterFields = new GridView();
            gridViewFilterFields.CssClass = "ms-listviewtable";
            gridViewFilterFields.Width = Unit.Percentage(100);
            gridViewFilterFields.AutoGenerateColumns = false;
            gridViewFilterFields.GridLines = GridLines.None;
            // Deletion is handled by rewriting the XML list, not by any data source control, since
            // the grid is bound directly to a List of FilterField.
            gridViewFilterFields.RowDeleting += new GridViewDeleteEventHandler(gridViewFilterFields_RowDeleting);
            ButtonField buttonField = new ButtonField();
            buttonField.ButtonType = ButtonType.Image;
            buttonField.ImageUrl = "/_layouts/images/delitem.gif";
            buttonField.HeaderStyle.CssClass = "ms-vh-icon";
            buttonField.ItemStyle.CssClass = "ms-vb-icon";
            // The command name "Delete" is what makes the GridView raise RowDeleting when the
            // image button is clicked.
            buttonField.CommandName = "Delete";
            gridViewFilterFields.Columns.Add(buttonField);
            // Each DataField must match a public FilterField property name exactly, because the
            // grid is bound to FilterField objects.
            BoundField boundField = new BoundField();
            boundField.DataField = "SourceWebPartTitle";
            boundField.HeaderText = "Source WebPart";
            boundField.HeaderStyle.CssClass = "ms-vh2";
            boundField.ItemStyle.CssClass = "ms-vb2";
            gridViewFilterFields.Columns.Add(boundField);
            boundField = new BoundField();
            boundField.DataField = "TitleField";
            boundField.HeaderText = "Source Field";
            boundField.HeaderStyle.CssClass = "ms-vh2";
            boundField.ItemStyle.CssClass = "ms-vb2";
            gridViewFilterFields.Columns.Add(boundField);
            boundField = new BoundField();
            // Binds a bool, so the column shows True or False.
            boundField.DataField = "UseDropDownList";
            boundField.HeaderText = "Is drop-down";
            boundField.HeaderStyle.CssClass = "ms-vh2";
            boundField.ItemStyle.CssClass = "ms-vb2";
            gridViewFilterFields.Columns.Add(boundField);

            cell.Controls.Add(gridViewFilterFields);
            cell.Controls.Add(new LiteralControl("</nobr></div></div>"));
            tableRow.Cells.Add(cell);
            return tableRow;
        }


        private TableRow CreateOtherControl()
        {
            TableRow tableRow = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionHead\"><b>Other:</b></div>"));
            cell.Controls.Add(new LiteralControl("<div class=\"UserSectionBody\"><div class=\"UserControlGroup\"><nobr>"));

            Table table = new Table();
            table.CellPadding = 0;
            table.CellSpacing = 0;
            table.Style[HtmlTextWriterStyle.BorderCollapse] = "collapse";
            table.Attributes.Add("width", "100%");
            TableRow headerTableRow = new TableRow();
            TableCell headerTableCell = new TableCell();
            overrideOriginalFilter = new CheckBox();
            overrideOriginalFilter.Text = "Override original view's filter";
            overrideOriginalFilter.CssClass = "UserInput";
            overrideOriginalFilter.Style[HtmlTextWriterStyle.Width] = "100%";
            headerTableCell.Controls.Add(overrideOriginalFilter);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);
            headerTableRow = new TableRow();
            headerTableCell = new TableCell();
            showApplyButton = new CheckBox();
            showApplyButton.Text = "Show Apply button";
            showApplyButton.CssClass = "UserInput";
            showApplyButton.Style[HtmlTextWriterStyle.Width] = "100%";
            headerTableCell.Controls.Add(showApplyButton);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);
            headerTableRow = new TableRow();
            headerTableCell = new TableCell();
            showClearButton = new CheckBox();
            showClearButton.Text = "Show Clear button";
            showClearButton.CssClass = "UserInput";
            showClearButton.Style[HtmlTextWriterStyle.Width] = "100%";
            headerTableCell.Controls.Add(showClearButton);
            headerTableRow.Cells.Add(headerTableCell);
            table.Rows.Add(headerTableRow);

            cell.Controls.Add(table);
            cell.Controls.Add(new LiteralControl("</nobr></div></div>"));
            tableRow.Cells.Add(cell);
            return tableRow;
        }


        private TableRow CreateSeparator()
        {
            TableRow tableRow = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl("<div class=\"UserDottedLine\"></div>"));
            tableRow.Cells.Add(cell);
            return tableRow;
        }


        /// <summary>
        /// Copies the three display flags, the override flag and the XML list onto the web part.
        /// The web part and field drop-downs are not saved, because they serve only to build
        /// entries in the XML list.
        /// </summary>
        public override bool ApplyChanges()
        {
            EnsureChildControls();
            FilterWebPart filterWebPart = WebPartToEdit as FilterWebPart;

            if (filterWebPart != null)
            {
                filterWebPart.OverrideOriginalFilter = overrideOriginalFilter.Checked;
                filterWebPart.ShowAllListViewWebPart = showAllListViewWebPart.Checked;
                filterWebPart.ShowApplyButton = showApplyButton.Checked;
                filterWebPart.ShowClearButton = showClearButton.Checked;
                filterWebPart.FilterFieldsXml = filterFieldsXML.Text;
            }

            // Returns true even when WebPartToEdit is not a FilterWebPart and nothing was copied.
            return true;
        }

        /// <summary>
        /// Fills the controls from the web part. The steps must run in order: the XML goes into the
        /// text box before the grid is bound from it, and the show-all flag is set before the
        /// handler below reads it.
        /// </summary>
        public override void SyncChanges()
        {
            EnsureChildControls();
            FilterWebPart filterWebPart = WebPartToEdit as FilterWebPart;

            if (filterWebPart != null)
            {
                overrideOriginalFilter.Checked = filterWebPart.OverrideOriginalFilter;
                showAllListViewWebPart.Checked = filterWebPart.ShowAllListViewWebPart;
                showApplyButton.Checked = filterWebPart.ShowApplyButton;
                showClearButton.Checked = filterWebPart.ShowClearButton;
                filterFieldsXML.Text = filterWebPart.FilterFieldsXml;

                // Parses the text just copied into the text box. An empty or null value gives an
                // empty list, so the grid shows no rows.
                List<FilterField> filterFields = FilterField.GetListFromXml(filterFieldsXML.Text);

                gridViewFilterFields.DataSource = filterFields;
                gridViewFilterFields.DataBind();

                // Calls the handler directly because setting Checked in code raises no
                // CheckedChanged. The call refills the source web parts and, through them, the
                // fields.
                showAllListViewWebPart_CheckedChanged(showAllListViewWebPart, EventArgs.Empty);
            }

        }

        /// <summary>
        /// Rebuilds the source web part list from the collection that the checkbox selects, then
        /// refreshes the fields to match. It is also called from SyncChanges, so it runs both on a
        /// postback and during sync.
        /// </summary>
        private void showAllListViewWebPart_CheckedChanged(object sender, EventArgs e)
        {
            // Cleared first so that a refill never keeps entries from the other collection.
            webParts.Items.Clear();
            FilterWebPart filterWebPart = WebPartToEdit as FilterWebPart;
            
            if (filterWebPart != null)
            {
                WebPart[] webPartsCollection = showAllListViewWebPart.Checked ? filterWebPart.GetAllListViewWebParts() : filterWebPart.GetConsumerWebParts();

                foreach (WebPart webPart in webPartsCollection)
                {
                    ListItem item = new ListItem();
                    item.Text = webPart.Title;
                    item.Value = webPart.ID;
                    webParts.Items.Add(item);
                }
            }

            // Runs even when no web part was added. In that case SelectedValue is empty, the
            // lookup finds no list view, and the fields list stays cleared. Otherwise the first
            // item is selected and its fields are loaded.
            webParts_SelectedIndexChanged(webParts, EventArgs.Empty);
        }

        /// <summary>
        /// Loads the fields of the selected web part's view into the fields list. It does this only
        /// when the selected part is a ListViewWebPart; any other part, or none, leaves the list
        /// empty.
        /// </summary>
        private void webParts_SelectedIndexChanged(object sender, EventArgs e)
        {
            fields.Items.Clear();
            FilterWebPart filterWebPart = WebPartToEdit as FilterWebPart;

            if (filterWebPart != null)
            {
                // Looks up the web part by the ID stored as the selected item's value.
                ListViewWebPart listViewWebPart = filterWebPart.GetWebPartById(webParts.SelectedValue) as ListViewWebPart;

                if (listViewWebPart != null)
                {
                    SPWeb web = SPControl.GetContextWeb(Context);
                    // ListName and ViewGuid are read as GUID strings. new Guid throws
                    // FormatException on text that is not a GUID, and the indexers fail when the
                    // list or view is missing.
                    SPList list = web.Lists[new Guid(listViewWebPart.ListName)];
                    SPView view = list.Views[new Guid(listViewWebPart.ViewGuid)];
                    // Follows the view's column order, so the drop-down lists fields in the same
                    // order as the view.
                    foreach (string viewField in view.ViewFields)
                    {
                        SPField field = list.Fields.GetField(viewField);
                        SPFieldComputed fieldComputed = field as SPFieldComputed;
                        // For a computed field that references other fields, the title is kept but
                        // the value is the first referenced field's name. For example, a computed
                        // column over a Title field is stored under Title's name, which the filter
                        // can use.
                        if (fieldComputed != null && fieldComputed.FieldReferences != null)
                        {
                            fields.Items.Add(new ListItem(field.Title, fieldComputed.FieldReferences[0]));
                        }
                        else
                        {
                            fields.Items.Add(new ListItem(field.Title, field.InternalName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one entry built from the current selections, unless an entry with the same key is
        /// already present, then writes the list back to the hidden text box and rebinds the grid.
        /// </summary>
        private void addButton_Click(object sender, EventArgs e)
        {
            FilterWebPart filterWebPart = WebPartToEdit as FilterWebPart;

            // Does nothing when either drop-down has no selection, which happens when no source
            // web part or no field was loaded.
            if (filterWebPart != null && webParts.SelectedItem != null && fields.SelectedItem != null)
            {
                List<FilterField> filterFields = FilterField.GetListFromXml(filterFieldsXML.Text);
                bool isNotDuplicated = true;

                foreach(FilterField filterField in filterFields)
                {
                    // The key is the web part ID and internal name compared without regard to
                    // case, plus the exact drop-down flag. For example, an existing entry with
                    // "title", no drop-down, blocks adding "Title" without a drop-down, but not
                    // "Title" with a drop-down.
                    if(filterField.SourceWebPartId.Equals(webParts.SelectedItem.Value, StringComparison.OrdinalIgnoreCase)
                        && filterField.InternalNameField.Equals(fields.SelectedItem.Value, StringComparison.OrdinalIgnoreCase)
                        && filterField.UseDropDownList == isDropDown.Checked)
                    {
                        isNotDuplicated = false;
                    }
                }

                if (isNotDuplicated)
                {
                    error.Visible = false;
                    FilterField filterField = new FilterField();
                    filterField.SourceWebPartTitle = webParts.SelectedItem.Text;
                    filterField.SourceWebPartId = webParts.SelectedItem.Value;
                    filterField.TitleField = fields.SelectedItem.Text;
                    filterField.InternalNameField = fields.SelectedItem.Value;
                    filterField.UseDropDownList = isDropDown.Checked;
                    filterFields.Add(filterField);
                }
                else
                {
                    error.Visible = true;
                }

                // The list is written back even when nothing was added, which gives the same
                // entries in freshly serialized form.
                filterFieldsXML.Text = FilterField.ListToXml(filterFields);

                gridViewFilterFields.DataSource = filterFields;
                gridViewFilterFields.DataBind();
            }
        }

        /// <summary>
        /// Removes the clicked row from the list parsed out of the hidden text box, then saves the
        /// list and rebinds the grid.
        /// </summary>
        void gridViewFilterFields_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            List<FilterField> filterFields = FilterField.GetListFromXml(filterFieldsXML.Text);
            // RowIndex matches the list index because the grid is always bound to this list,
            // parsed from the same text in the same order. Three entries with row 1 deleted leave
            // entries 0 and 2.
            filterFields.RemoveAt(e.RowIndex);
            filterFieldsXML.Text = FilterField.ListToXml(filterFields);

            gridViewFilterFields.DataSource = filterFields;
            gridViewFilterFields.DataBind();
        }

    }
}
