/*
 * Shared string values as static fields: three hold "1" and the rest hold their own field names.
 */
namespace cytaVex.Projects.Blocs.CommonDtos
{
    public static class ProjectConstants
    {
        public static string Floor1 = "1";
        public static string Blocs = "1";
        public static string Apartment1 = "1";
        public static string SelectedType = "SelectedType";
        public static string SelectedAppartmentFacade = "SelectedAppartmentFacade";
        public static string Encashier = "Encashier";
        public static string Decashier = "Decashier";
    }
}
