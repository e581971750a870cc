// Stand-in for the CSML matrix library (not served by any registry): the complex numbers that the
// model's curve fits use. Only the members the model calls.
using System;

namespace CSML
{
    public struct Complex
    {
        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        public static Complex One { get { return new Complex(1, 0); } }

        public static Complex Zero { get { return new Complex(0, 0); } }

        public double Re;

        public double Im;

        public static implicit operator Complex(double value)
        {
            return new Complex(value, 0);
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.Re + b.Re, a.Im + b.Im);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.Re - b.Re, a.Im - b.Im);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.Re * b.Re - a.Im * b.Im, a.Re * b.Im + a.Im * b.Re);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.Re * b.Re + b.Im * b.Im;
            return new Complex((a.Re * b.Re + a.Im * b.Im) / d, (a.Im * b.Re - a.Re * b.Im) / d);
        }

        public double Abs()
        {
            return Math.Sqrt(Re * Re + Im * Im);
        }
    }
}
