/*
 * Holds an integer id and a float width and height, all publicly settable with no range checks.
 */
namespace JallaLor { 
    public class myDimensions {

	    public int id { get; set; }
	    public float width { get; set; }
	    public float height { get; set; }



    }


}
