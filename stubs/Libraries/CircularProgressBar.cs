// Stand-in for the CircularProgressBar library, which no registry serves: a plain ProgressBar
// (Value 0..100) that the patchers and Form1 drive.
namespace CircularProgressBar
{
    public class CircularProgressBar : System.Windows.Forms.ProgressBar
    {
    }
}
