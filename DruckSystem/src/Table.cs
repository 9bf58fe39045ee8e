using System;
using System.Collections.Generic;
using System.Text;

namespace DruckSystem
{
	/// <summary>
	/// Datenhalter für einzufügende Tabellen
	/// </summary>
	public class Table {

		public StringBuilder head = new StringBuilder();
		/// <summary>
		/// Rows may have different lengths. toDruckTabelle pads them to the widest row.
		/// </summary>
		private List<List<Zelle>> data = new List<List<Zelle>>();

		/// <summary>
		/// Null until newRow or addRowAndSetCurrent is called. addField before either throws.
		/// </summary>
		private List<Zelle> currentRow;

		/**
		 * vertical first line
		 */
		public Boolean vFirst = true;
		/**
		 * vertical normal lines
		 */
		public Boolean vLines = true;
		/**
		 * vertical the last line
		 */
		public Boolean vLast = true;
		/**
		 * horizontal first line
		 */
		public Boolean hFirst = true;
		/**
		 * horizontal normal lines
		 */
		public Boolean hLines = true;
		/**
		 * horizontal the last line
		 */
		public Boolean hLast = true;

		/**
		 * add a list as row
		 * @param row the row to add
		 */
		public void addRow(List<Zelle> row) {
			this.data.Add(row);
		}

		/**
		 * add a list as row and defined it as current row
		 * @param row
		 */
		public void addRowAndSetCurrent(List<Zelle> row) {
			this.data.Add(row);
			this.currentRow = row;
		}

		/**
		 * create a new row from each entry added with {@link #addField(Zelle)}
		 */
		public void newRow() {
			this.currentRow = new List<Zelle>();
			this.data.Add(currentRow);
		}

		/**
		 * add a zelle to the current row
		 * @param field cell to add
		 */
		public void addField(Zelle field) {
			this.currentRow.Add(field);
		}

		/**
		 * add each given entry as cell with text
		 * @param fields fields to add
		 */
		public void addField(params String[] fields) {
			foreach (String field in fields) {
				this.addField(new Zelle(field));
			}
		}

		/**
		 * convert the object with {@link #noNull(Object)} and add to the current row
		 * @param field cell to add
		 */
		public void addField(object field) {
			// Goes through NoNull, so null values become text cells instead of null cells.
			this.addField(Utils.Tools.NoNull(field));
		}

		/**
		 * add a formated string as cell
		 * @param field string format
		 * @param args format arguments
		 */
		public void addFieldFormated(String field, params object[] args) {
			this.addField(String.Format(field, args));
		}

		/**
		 * set the "borders" on off <br/>
		 * on: cell borders; off: no
		 * @param borders on/off (true/false)
		 */
		public void setAllBorders(Boolean borders) {
			this.hFirst = borders;
			this.hLines = borders;
			this.hLast = borders;
			this.vFirst = borders;
			this.vLines = borders;
			this.vLast = borders;
		}

		/// <summary>
		/// Builds a rectangular cell grid. Short rows are padded with empty cells, and null cells
		/// are replaced with empty cells in the stored rows too. A table with no rows yields a 0x0
		/// grid.
		/// </summary>
		public Tabelle toDruckTabelle() {
			int maxColumns = 0;
			foreach (List<Zelle> row in this.data)
			{
				maxColumns = Math.Max(maxColumns, row.Count);
			}

			var rowEntries = new Zelle[this.data.Count, maxColumns];

			for(int i = 0; i < this.data.Count; i++) {
				var row = this.data[i];

				int column = row.Count;

				for (int j = 0; j < column; j++) {
					var zelle = row[j];
					if(zelle == null) {
						zelle = new Zelle();
						this.data[i][j] = zelle;
					}
					rowEntries[i, j] = zelle;
				}

				for (int j = column; j < maxColumns; j++) {
					rowEntries[i, j] = new Zelle();
				}
			}

			var data = new Tabelle(rowEntries);

			// The head is attached only when it contains text, so an empty builder leaves
			// ueberTabelle unset.
			if(!String.IsNullOrEmpty(this.head.ToString())) {
				data.ueberTabelle = this.head;
			}

			data.hasHFirst = this.hFirst;
			data.hasHLines = this.hLines;
			data.hasHLast = this.hLast;

			data.hasVFirst = this.vFirst;
			data.hasVLines = this.vLines;
			data.hasVLast = this.vLast;

			return data;
		}
	}
}
