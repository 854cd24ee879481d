/// <summary>
/// Stores a reference to the manager that constructs it, nothing more.
/// </summary>
public class CustomObjectParser
{
   private CustomObjectManager mManager;

   public CustomObjectParser(CustomObjectManager lManager)
   {
      mManager = lManager;
   }
}
