/*
 * Plain data holders for one study's per-factor valuation totals by zone, and for worker counts
 * per factor and zone, with no behaviour of their own.
 */
namespace Welronia.Fpsico.Helpers {
	public class ValoracionResumenEstudio {
		public int StudyId { get; set; }
		public short FactorId { get; set; }
		public string Code { get; set; }
		public int TotalWeight { get; set; }
		public short ZoneId { get; set; }
		public int Workers { get; set; }
		public double Percent { get; set; }
	}

	public class TrabajadoresFactorYRiesgo {
		public short FactorId { get; set; }
		public short ZoneId { get; set; }
		public int Workers { get; set; }
	}

}
