#pragma warning disable 1591

namespace ServiceInicio
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="OpenLicencias")]
	public partial class LicenciasDataClassesDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    #region Definiciones de métodos de extensibilidad
    partial void OnCreated();
    #endregion
		
		public LicenciasDataClassesDataContext() : 
				base(global::System.Configuration.ConfigurationManager.ConnectionStrings["OpenLicenciasConnectionString"].ConnectionString, mappingSource)
		{
			OnCreated();
		}
		
		public LicenciasDataClassesDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public LicenciasDataClassesDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public LicenciasDataClassesDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public LicenciasDataClassesDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public System.Data.Linq.Table<Licencias> Licencias
		{
			get
			{
				return this.GetTable<Licencias>();
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Licencias")]
	public partial class Licencias : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private decimal _id;
		
		private string _nomPc;
		
		private string _app;
		
		private string _empresa;
		
		private System.DateTime _fechaIni;
		
		private System.DateTime _fechaFin;
		
    #region Definiciones de métodos de extensibilidad
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void Onid_Changing(decimal value);
    partial void Onid_Changed();
    partial void OnnomPc_Changing(string value);
    partial void OnnomPc_Changed();
    partial void Onapp_Changing(string value);
    partial void Onapp_Changed();
    partial void Onempresa_Changing(string value);
    partial void Onempresa_Changed();
    partial void OnfechaIni_Changing(System.DateTime value);
    partial void OnfechaIni_Changed();
    partial void OnfechaFin_Changing(System.DateTime value);
    partial void OnfechaFin_Changed();
    #endregion
		
		public Licencias()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", AutoSync=AutoSync.OnInsert, DbType="Decimal(18,0) NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public decimal id
		{
			get
			{
				return this._id;
			}
			set
			{
				if ((this._id != value))
				{
					this.Onid_Changing(value);
					this.SendPropertyChanging();
					this._id = value;
					this.SendPropertyChanged("id");
					this.Onid_Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nomPc", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
		public string nomPc
		{
			get
			{
				return this._nomPc;
			}
			set
			{
				if ((this._nomPc != value))
				{
					this.OnnomPc_Changing(value);
					this.SendPropertyChanging();
					this._nomPc = value;
					this.SendPropertyChanged("nomPc");
					this.OnnomPc_Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_app", DbType="VarChar(50) NOT NULL", CanBeNull=false)]
		public string app
		{
			get
			{
				return this._app;
			}
			set
			{
				if ((this._app != value))
				{
					this.Onapp_Changing(value);
					this.SendPropertyChanging();
					this._app = value;
					this.SendPropertyChanged("app");
					this.Onapp_Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_empresa", DbType="VarChar(50)")]
		public string empresa
		{
			get
			{
				return this._empresa;
			}
			set
			{
				if ((this._empresa != value))
				{
					this.Onempresa_Changing(value);
					this.SendPropertyChanging();
					this._empresa = value;
					this.SendPropertyChanged("empresa");
					this.Onempresa_Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fechaIni", DbType="DateTime NOT NULL")]
		public System.DateTime fechaIni
		{
			get
			{
				return this._fechaIni;
			}
			set
			{
				if ((this._fechaIni != value))
				{
					this.OnfechaIni_Changing(value);
					this.SendPropertyChanging();
					this._fechaIni = value;
					this.SendPropertyChanged("fechaIni");
					this.OnfechaIni_Changed();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fechaFin", DbType="DateTime NOT NULL")]
		public System.DateTime fechaFin
		{
			get
			{
				return this._fechaFin;
			}
			set
			{
				if ((this._fechaFin != value))
				{
					this.OnfechaFin_Changing(value);
					this.SendPropertyChanging();
					this._fechaFin = value;
					this.SendPropertyChanged("fechaFin");
					this.OnfechaFin_Changed();
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
