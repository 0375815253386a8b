/*
 * Plain data of two int bounds, an AseLoop value and a name.
 */
namespace Gaia.Engine
{
public class AseTag
{
	public int From;
	public int To;
	public AseLoop Loop;
	public string Name;
}

}
