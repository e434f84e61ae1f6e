/*
 * Binds an ADO.NET parameter to a mapping kind and to an index into delta values, with
 * auto-increment and generator details that start as false and empty and may be set later.
 * ParamMappingCollection is a plain list of these bindings whose constructors pass their arguments
 * straight to List.
 */
namespace BranoMex.DataAbstract.Server
{
    public class ParamMapping
	{
		#region Declarations
		private readonly int fDeltaValueIndex;
		private readonly ParamMappingType fMappingType;
		private readonly System.Data.IDataParameter fParameter;

		private bool fIsAutoInc;
		private string fGeneratorName;
		#endregion
		
		#region Constructors
		public ParamMapping(System.Data.IDataParameter parameter, ParamMappingType mappingType, int deltaValueIndex)
		{
			this.fDeltaValueIndex = deltaValueIndex;
			this.fMappingType = mappingType;
			this.fParameter = parameter;
			
			this.fIsAutoInc = false;
			this.fGeneratorName = string.Empty;
		}
		#endregion

		#region Properties
		public int DeltaValueIndex => fDeltaValueIndex;

        public ParamMappingType MappingType => fMappingType;

        public System.Data.IDataParameter Parameter => fParameter;

        public bool IsAutoInc
		{
			get { return this.fIsAutoInc;	}
			set { this.fIsAutoInc = value;	}
		}
		
		public string GeneratorName
		{
			get { return this.fGeneratorName; 	}
			set { this.fGeneratorName = value;	}
		}
		#endregion
    }

    /// <summary>
    /// Adds no behaviour of its own; the constructors forward capacity or initial contents to List.
    /// </summary>
    public class ParamMappingCollection : System.Collections.Generic.List<ParamMapping>
    {
        public ParamMappingCollection(int capacity) : base(capacity)
        {
        }

        public ParamMappingCollection(System.Collections.Generic.IEnumerable<ParamMapping> collection) : base(collection)
        {
        }

        public ParamMappingCollection() : base()
        {
        }
    }

}
