using System;
using System.Collections.Generic;

using Evrivik.Classes;

namespace Evrivik.Config5
{
	///<summary>Predstavuje sekciu.</summary>
	public class ConfSection : IObject
	{

		///<summary>Vytvori sekciu so zadanymi vlasnostami.</summary>
		public ConfSection(ConfDefinition Definition, int Id, String Caption, String Name, int Address, int IconId, String Description)
			: this(Definition)
		{

			this.id = Id;
			this.caption = Caption;
			this.name = Name;
			this.address = Address;
			this.iconId = IconId;
			this.description = Description;
		}

		///<summary>Vytvori sekciu so zadanymi vlasnostami.</summary>
		public ConfSection(ConfDefinition Definition)
		{
			this.definition = Definition;			
			// Items are indexed both by id and by address; AddItem and RemoveItem keep the two
			// lists in step.
			this.items = new IdsList<ConfItem>(null);
			this.itemsByAddress = new IdsList<ConfItem>(null);
			this.parameters = new IdsList<ConfParameter>(null);
			this.orderedParameters = new List<ConfParameter>();
			this.nameParameters = new SortedList<string, ConfParameter>();
		}		

		//nastavenia a vlastnosti
		private ConfDefinition definition;
		///<summary>Rodicovska definicia konfiguracie.</summary>
		public ConfDefinition Definition
		{
			get { return this.definition; }
		}

		private int id;
		///<summary>Interny unikatny identifikator.</summary>
		public int Id
		{
			get { return this.id; }
			set { this.id = value; }
		}
		

		private string caption;
		///<summary>Zobrazovany popis.</summary>
		public string Caption
		{
			get { return this.caption; }
			set { this.caption = value; }
		}

		private string name;
		///<summary>Systemovy popis.</summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
		
		///<summary>Typ v konfiguracnom subore.</summary>
		public int TypeId
		{
			// Fixed record type for sections in the configuration file; TypeIdEx carries the
			// definition type.
			get { return 601; }
		}

		///<summary>Typ v konfiguracnom subore</summary>
		public int TypeIdEx
		{
			get { return this.definition.Type; }
		}

		///<summary>Id rodica v konfiguracnom subore.</summary>
		public int ParentId
		{
			get { return 0; }
		}

		private int address;
		///<summary>Adresa v parametroch.</summary>
		public int Address
		{
			get { return this.address; }
			set { this.address = value; }
		}

		private int iconId;
		///<summary>Id ikony v samotnom konfiguracnom subore.</summary>
		public int IconId
		{
			get { return this.iconId; }
			set { this.iconId = value; }
		}

		private string description;
		///<summary>Dalsi popis.</summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}
		///<summary>Prvky sekcie.</summary>
		///<remarks>Spravie zoznam prvkov konfiguracie a prisltupove kluce.</remarks>
		private IdsList<ConfItem> items;
		///<summary>Zoznam prvkov.</summary>
		public IdsList<ConfItem> Items
		{
			get { return items; }
		}

		private IdsList<ConfItem> itemsByAddress;
		///<summary>Indexovany zoznam prvkov podla adresy.</summary>
		public IdsList<ConfItem> ItemsByAddress
		{
			get { return itemsByAddress; }
		}		

		///<summary>Parametre sekcie.</summary>
		///<remarks>Spravie zoznam parametrov konfiguracie a prisltupove kluce.</remarks>
		private IdsList<ConfParameter> parameters;
		///<summary>Zoznam parametrov.</summary>
		public IdsList<ConfParameter> Parameters
		{
			get { return parameters; }
		}

		private List<ConfParameter> orderedParameters;
		
		///<summary>Zoznam prvkov zoradenych v poradi kako plynule z konfiguracneho suboru.</summary>
		public List<ConfParameter> OrderedParameters
		{
			get { return orderedParameters; }
		}

		/// <summary>
		/// Keyed by lower-case name, so name lookups ignore case and a later parameter with the
		/// same name replaces the earlier one here while both stay in the id list.
		/// </summary>
		SortedList<string, ConfParameter> nameParameters;

		private ConfParameter idParameter;
		///<summary>Parameter identifikatoru.</summary>
		public ConfParameter IdParameter
		{
			get
			{
				return this.idParameter;
			}
		}

		///<summary>Indikator ci sekcia ma parameter pre id.</summary>
		public bool HasIdParameter
		{
			get { return this.IdParameter != null; }
		}

		///<summary>Prida novy prvok.</summary>
		public ConfItem AddItem(int Id, string Caption, string Name, int Address, int IconId, int Settings, string Description)
		{
			// Checks both id and address first so that neither index is left half updated by a
			// duplicate.
			if (this.Items[Id] != null)
				throw new DuplicateConfigurationEntryException("ConfItem", "Id", Id.ToString());
			if (this.ItemsByAddress[Address] != null)
				throw new DuplicateConfigurationEntryException("ConfItem", "Address", Address.ToString());
			ConfItem result = new ConfItem(this, Id, Caption, Name, Address, IconId, Settings, Description);
			this.AddItem(result);
			return result;
		}

		///<summary>Prida novy prvok.</summary>
		public void AddItem(ConfItem Item)
		{
			this.items.Add(Item.Id, Item);
			this.itemsByAddress.Add(Item.Address, Item);
		}

		///<summary>Prida novy parameter.</summary>
		public ConfParameter AddParameter(int Id, string Caption, string Name, int Type,  int Size, int EnumId, int Settings, string Format, string Description)
		{
			if (this.Parameters[Id] != null)
				throw new DuplicateConfigurationEntryException("ConfParameter", "Id", Id.ToString());
			
			ConfParameter result = new ConfParameter(this, Id, Caption, Name, Type, Size,  EnumId, Settings, Format, Description);
			// This uses a culture-sensitive comparison while IsId uses an ordinal one, so the two
			// can differ for some cultures. Only this overload sets idParameter; adding a ready
			// parameter does not.
			if (result.Name.Equals("Id", StringComparison.CurrentCultureIgnoreCase))
				idParameter = result;
			this.AddParameter(result);
			return result;
		}

		///<summary>Prida novy parameter.</summary>
		public void AddParameter(ConfParameter Parameter)
		{
			this.parameters.Add(Parameter.Id, Parameter);
			
			this.orderedParameters.Add(Parameter);
			this.nameParameters[Parameter.Name.ToLowerInvariant()] = Parameter;
		}

		///<summary>Vrati parameter zadaneho mena.</summary>
		public ConfParameter GetParameter(string name)
		{
			ConfParameter result;
			// Returns null when no parameter has the name; a null name throws.
			this.nameParameters.TryGetValue(name.ToLowerInvariant(), out result);
			return result;
		}

		///<summary>Vrati parametre, ktorych meno zacina zadanym prefixom.</summary>
		public List<ConfParameter> GetParametersByNamePrefix(string namePrefix)
		{
			List<ConfParameter> result = new List<ConfParameter>();
			foreach (KeyValuePair<string, ConfParameter> kv in this.nameParameters)
				if (kv.Key.StartsWith(namePrefix, StringComparison.OrdinalIgnoreCase))
					result.Add(kv.Value);
			return result;
		}

		///<summary>umoznuje porovnavat dva objekty na zaklade svojich vlastnosti.</summary>
		public static int CompareByCaption(ConfSection section1, ConfSection section2)
		{
			if (section1 != null && section2 != null)
			{
				int result = String.Compare(section1.Caption, section2.Caption, true);
				if (result == 0)
					result = Math.Sign(section1.Address - section2.Address);
				return result;
			}
			else if (section1 == null && section2 != null)
				return 1;
			else if (section1 != null && section2 == null)
				return -1;
			return 0;
		}

		///<summary>Najde duplikaciu vsetkych klucov.</summary>
		/// <remarks>Dovoluje nastavit ID ktore ignoruje a pri hladani sa nan ezme.</remarks>
		public ConfItem FindItemDuplicate(int IgnoredId, string Caption, string Name, int Address)
		{
			// A match on any one of caption, name or address counts as a duplicate; IgnoredId lets
			// an item being edited skip itself.
			foreach (var item in items)
				if (item.Id != IgnoredId
					&& (item.Caption == Caption
					    || item.Name == Name
						|| item.Address == Address))
					return item;
			return null;
		}

		///<summary>Najde duplikaciu klucov.</summary>
		/// <remarks>Dovoluje nastavit ID ktore ignoruje a pri hladani sa nan ezme.</remarks>
		public ConfParameter FindParameterDuplicate(int IgnoredId, string Name)
		{
			foreach (var parameter in parameters)
				if (parameter.Id != IgnoredId
					&& (parameter.Name == Name))
					return parameter;
			return null;
		}

		///<summary>Odstrani zadany prvok z kolekcie prvkov.</summary>
		public void RemoveItem(ConfItem Item)
		{
			this.items.Remove(Item.Id);
			this.itemsByAddress.Remove(Item.Address);
		}

		///<summary>Odstrani zadany parameter z kolekcie parametrov.</summary>
		public void RemoveParameter(ConfParameter Parameter)
		{
			this.parameters.Remove(Parameter.Id);
			this.orderedParameters.Remove(Parameter);
			this.nameParameters.Remove(Parameter.Name.ToLowerInvariant());
			// Also detaches the parameter from every item so no item keeps a reference to a
			// removed parameter.
			foreach (ConfItem item in itemsByAddress)
				item.RemoveParameter(Parameter);
		}
		
		///<summary>Vrati prvu adresu od zadanej, ktora sa medzi prvkami nevyskytuje.</summary>
		public int GetNewItemAddress(int Address)
		{
			// Increments until a free address is found, for example 5 with 5 and 6 taken gives 7.
			while (itemsByAddress[Address] != null)
				Address++;
			return Address;
		}

		///<summary>Vrati nazov pre nove pridany prvok, ktory neexituje.</summary>
		public string GetNewItemName(String Name)
		{
			int value;
			int i = Name.LastIndexOf("_");
			// A numeric suffix after the last underscore is stripped and counting continues from
			// it, so Name_3 tries Name_3, then Name_4. The i > 1 check leaves very short prefixes
			// unsplit. Suffix 1 or no suffix yields the bare name.
			if (i > 1 && Int32.TryParse(Name.Substring(i + 1), out value))
				Name = Name.Substring(0, i);
			else
				value = 1;
			string result = Name;
			bool collision;
			do
			{
				if (value == 1)
				    result = Name;
				else
				    result = Name + "_" + value.ToString();
				collision = false;
				foreach (ConfItem item in items)
					if (item.Name == result)
					{
						collision = true;
						value++;
						break;
					}
			} while (collision);
			return result;
		}

		///<summary>Vrati nazov pre nove pridany prvok, ktory neexituje.</summary>
		public string GetNewItemCaption(String Caption)
		{
			int value;
			int i = Caption.LastIndexOf(" ");
			if (i > 1 && Int32.TryParse(Caption.Substring(i + 1), out value))
				Caption = Caption.Substring(0, i);
			else
				value = 1;
			string result = Caption;
			bool collision;
			do
			{
				if (value == 1)
					result = Caption;
				else
					result = Caption + " " + value.ToString();
				collision = false;
				foreach (ConfItem item in items)
					if (item.Caption == result)
					{
						collision = true;
						value++;
						break;
					}
			} while (collision);
			return result;
		}

		///<summary>Vrati nazov pre nove pridany parameter, ktory neexistuje.</summary>
		public string GetNewParameterName(String Name)
		{
			int value;
			int i = Name.LastIndexOf("_");
			// Same scheme as item names, but checked against parameters; for example Temp with
			// Temp and Temp_2 taken gives Temp_3.
			if (i > 1 && Int32.TryParse(Name.Substring(i + 1), out value))
				Name = Name.Substring(0, i);
			else
				value = 1;
			string result = Name;
			bool collision;
			do
			{
				if (value == 1)
					result = Name;
				else
					result = Name + "_" + value.ToString();
				collision = false;
				foreach (ConfParameter parameter in parameters)
					if (parameter.Name == result)
					{
						collision = true;
						value++;
						break;
					}
			} while (collision);
			return result;
		}

		///<summary>Vrati nazov pre nove pridany parameter, ktory neexistuje.</summary>
		public string GetNewParameterCaption(String Caption)
		{
			int value;
			int i = Caption.LastIndexOf(" ");
			if (i > 1 && Int32.TryParse(Caption.Substring(i + 1), out value))
				Caption = Caption.Substring(0, i);
			else
				value = 1;
			string result = Caption;
			bool collision;
			do
			{
				if (value == 1)
					result = Caption;
				else
					result = Caption + " " + value.ToString();
				collision = false;
				foreach (ConfParameter parameter in parameters)
					if (parameter.Caption == result)
					{
						collision = true;
						value++;
						break;
					}
			} while (collision);
			return result;
		}

		///<summary>Vrati pridanu kopiu zadaneho atributu.</summary>
		public ConfParameter CloneParameter(ConfItem item, ConfParameter param)
		{
			// The same instance is returned when the item does not yet have this section
			// parameter; otherwise a copy with id 0 and unique name and caption is made, not added
			// to the section.
			if (item != null && item.Parameters[param.Id] == null
				&& param == parameters[param.Id])
				return param;
			else
				return new ConfParameter(this, 0, GetNewParameterCaption(param.Caption), GetNewParameterName(param.Name), param.TypeIdEx, param.Size, param.EnumId, (int)param.Settings, param.Format.Text, param.Description);
		}

	}
}
