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
	public partial class UsusUploadDataClassesDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    #region Definiciones de métodos de extensibilidad
    partial void OnCreated();
    #endregion
		
		public UsusUploadDataClassesDataContext() : 
				base(global::System.Configuration.ConfigurationManager.ConnectionStrings["OpenLicenciasConnectionString1"].ConnectionString, mappingSource)
		{
			OnCreated();
		}
		
		public UsusUploadDataClassesDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public UsusUploadDataClassesDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public UsusUploadDataClassesDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public UsusUploadDataClassesDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public System.Data.Linq.Table<UsusUpload> UsusUpload
		{
			get
			{
				return this.GetTable<UsusUpload>();
			}
		}
	}
	
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.UsusUpload")]
	public partial class UsusUpload : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private string _claveUsuario;
		
		private string _empresa;
		
		private string _bloqueado;
		
    #region Definiciones de métodos de extensibilidad
    partial void OnLoaded();
    partial void OnValidate(System.Data.Linq.ChangeAction action);
    partial void OnCreated();
    partial void OnclaveUsuario_Changing(string value);
    partial void OnclaveUsuario_Changed();
    partial void Onempresa_Changing(string value);
    partial void Onempresa_Changed();
    partial void Onbloqueado_Changing(string value);
    partial void Onbloqueado_Changed();
    #endregion
		
		public UsusUpload()
		{
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_claveUsuario", DbType="VarChar(50) NOT NULL", CanBeNull=false, IsPrimaryKey=true)]
		public string claveUsuario
		{
			get
			{
				return this._claveUsuario;
			}
			set
			{
				if ((this._claveUsuario != value))
				{
					this.OnclaveUsuario_Changing(value);
					this.SendPropertyChanging();
					this._claveUsuario = value;
					this.SendPropertyChanged("claveUsuario");
					this.OnclaveUsuario_Changed();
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_bloqueado", DbType="VarChar(1)")]
		public string bloqueado
		{
			get
			{
				return this._bloqueado;
			}
			set
			{
				if ((this._bloqueado != value))
				{
					this.Onbloqueado_Changing(value);
					this.SendPropertyChanging();
					this._bloqueado = value;
					this.SendPropertyChanged("bloqueado");
					this.Onbloqueado_Changed();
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
