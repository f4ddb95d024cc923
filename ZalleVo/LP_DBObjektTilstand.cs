namespace ZalleVo
{
	/// <summary>
	/// Denne stuct kan bruges til at specificere hvilken tilstand et objekt er i.
	/// </summary>
	///<remarks> Structen er tænkt brugt med DBIndsæt og DBOpdater klasserne, som
	/// opdatere data og indsætter nye rækker i databasen.
	///</remarks>
	public struct LP_DBObjektTilstand
	{
		private string Dummy;
		//
		/// <summary> Bruges til at fortælle at objektet er kendt af databasen.
		/// Altså oprettet, eller hentet fra databasen.
		/// </summary>
		public static string OprettetIDB 
		{
			// The two markers differ, so comparing a stored state string with OprettetIDB tells a
			// created or loaded object from one that exists only in memory.
			get{ return "_oprettet"; }
		}
		//
		/// <summary>
		/// Bruges til at fortælle, at værdierne kun findes i instansen, og ikke i databasen.
		/// </summary>
		public static string IkkeOprettetIDB
		{
			get{ return "_ny"; }
		}
	}
}
