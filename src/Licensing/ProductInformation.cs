/*
 * Holds the configured product catalogue and looks products up by code or by an id that is the CRC
 * of the code. Assigning Produtos copies the array and makes its first entry Lite, which both
 * finders return when nothing matches; an empty array makes Lite null. The getter returns a copy,
 * so callers can't change the stored list, and Produtos must be assigned before either finder is
 * called.
 */
using System;
using System.Linq;

namespace RTLS.Api.Licensing
{
	public class ProductInformation
	{
		private readonly string _code;
		private readonly string _name;
		private readonly string _operationMode;
		private static ProductInformation[] _products;

		public ProductInformation()
		{
		}

		public ProductInformation(string code, string name, string operationMode)
		{
			_code = code;
			_name = name;
			_operationMode = operationMode;
		}

		public static ProductInformation[] Produtos
		{
			get
			{
				var products = _products.ToArray();
				return products;
			}

			set
			{
				_products = value.ToArray();
				Lite = _products.FirstOrDefault();
			}
		}

		public static ProductInformation Lite { get; private set; }

		/// <summary>
		/// FindById returns the first product whose code hashes to the requested id.
		/// </summary>
		public ushort Id => VeltebexKeyIdMaker.GetId(Code);

		public string Code => _code;

		public string Name => _name;

		public string OperationMode => _operationMode;

		public static ProductInformation FindById(ushort id)
		{
			ProductInformation result = Array.Find(Produtos, delegate(ProductInformation product)
			{
				return product.Id.Equals(id);
			});

			return result ?? Lite;
		}

		public static ProductInformation FindByCode(string code)
		{
			ProductInformation result = Array.Find(Produtos, delegate(ProductInformation product)
			{
				return product.Code.Equals(code);
			});

			return result ?? Lite;
		}
	}
}
