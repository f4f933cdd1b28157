namespace LayerView
{
using Microsoft.Win32;
using System.Runtime.ConstrainedExecution;

  class Driver
  {
    public Driver (){}
  }
}
