/*
 * Base class for the page's user controls. It gives them a data-access object fm tied to the
 * current request, plus helpers that fill an HTML table and switch a list box on or off. Handlers
 * must call CheckSession before they use fm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using flInterface;

namespace flWeb
{
    public class ControlBase : UserControl
    {
        protected IFlueMa fm = null;

        /// <summary>
        /// prüft, ob Session noch aktiv ist
        /// </summary>
        /// <returns>true, falls Session noch o.K.</returns>
        protected bool CheckSession()
        {
            // The hosting page must derive from PageBase, or this cast throws. When another
            // control on the same page has already set p.fm, that object is reused, so all
            // controls of one request share it.
            PageBase p = (PageBase)this.Page;
            fm = p.fm;

            if(fm == null)
            {
                IFlueMa fmg = (IFlueMa)Session["fm"];
                if(fmg != null)
                {
                    // The session's object is cloned and given its own database connection.
                    // Storing the clone on the page lets PageBase.Page_Unload release it at the
                    // end of the request.
                    fm = fmg.Clone(false);
                    fm.GetDB();
                    p.fm = fm;
                }
            }

            return fm != null;
        }

        protected void AddTabRow(HtmlTable tab, params string[] a)
        {
            int num = a.Length;
            int rownum = 1;
            // Each argument becomes one column and is split at line breaks, and the tallest column
            // sets the row count. For example, ("Name", "a\nb\nc", "") gives three rows:
            // Name|a|empty, then empty|b|empty, then empty|c|empty.
            string[][] sa = new string[num][];
            for(int i = num - 1; i >= 0; --i) 
            {
                if(String.IsNullOrWhiteSpace(a[i])) 
                {
                    sa[i] = null;
                } 
                else 
                {
                    sa[i] = a[i].Split('\n');
                    rownum = Math.Max(rownum, sa[i].Length);
                }
            }

            for(int r = 0; r < rownum; ++r)
            {
                HtmlTableRow row = new HtmlTableRow();
                tab.Rows.Add(row);
                for(int n = 0; n < num; ++n)
                {
                    HtmlTableCell cell = new HtmlTableCell();
                    row.Cells.Add(cell);
                    if (sa[n] != null && r < sa[n].Length)
                        cell.InnerText = sa[n][r];
                    else
                        cell.InnerText = "";
                }
            }            
        }

        protected void EnableList(bool en, ListBox lb)
        {
            if(en)
                lb.Attributes.Remove("disabled");
            else
                lb.Attributes.Add("disabled", "True");                
        }

    }
}
