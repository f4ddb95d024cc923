namespace ZalleVo
{
    /// <summary>
    /// CSV parsing uses the base regex splitting unchanged. Only the delimiters set on the instance
    /// change its behaviour.
    /// </summary>
    public class LPCsvParser: LPParser 
        {

         // Metoden her splitter og flaetter alle linient ud. Metoden returnerer enden tabel med
         // filen oplysning.. Metoden er kun knyttet til field seperators og Fieldtext seperator
         // Indlæsning og bestemmelse af hvad der er felt og hvad der ikke er er en helt speficik operation der ikke 
         // retvendigvis er det samme for forskellige format typer, hvilket forklare de mange specielle metoder
         // som andre typer har..
            public LPCsvParser() { }
        }
}
