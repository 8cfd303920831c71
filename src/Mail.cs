/*
 * Sends one HTML e-mail over SSL SMTP with fixed sender credentials, and reports the outcome as a
 * boolean plus error text. The caller passes body and subject, may then set To, and calls
 * enviaMail.
 */
using System;
using System.Web;
using System.Net.Mail;
using System.Net;


namespace ServiceInicio
{
    class Mail
    {
        public string To;
        private string Message;
        private string Subject;
      
        private string From = "";
        private System.Net.Mail.MailMessage Email;
        private string DE = "envios@mail.example";
        private string PASS = "<SMTP_PASSWORD>";
        private string SMTP = "smtp.mail.example";

       
        public string error="";

        public Mail(string Mensaje, string Asunto)
        {
            From = "envios@mail.example";
            // To is never set while this runs, so it always takes the default here, and callers
            // change the recipient by assigning To after construction.
            if (String.IsNullOrEmpty(To)) { To = "soporte@mail.example"; }
           
            Message = Mensaje;
            Subject = Asunto;
           
        }
        public bool enviaMail()
        {

            // A whitespace-only recipient, body or subject also fails, without contacting the
            // server.
            if (To.Trim().Equals("") || Message.Trim().Equals("") || Subject.Trim().Equals(""))
            {
                error = "El mail, el asunto y el mensaje son obligatorios";
                return false;
            }
            try
            {

                // <br/> para los saltos de linea
                Message = Message.Replace("\n", "<br/>");

                
                Email = new System.Net.Mail.MailMessage(From, To);
                Email.IsBodyHtml = true;
                Email.Subject = Subject;
                Email.Body = Message;
                Email.From = new MailAddress(From);
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(SMTP);

                smtp.EnableSsl = true;
                smtp.UseDefaultCredentials = false;
                smtp.Host = SMTP;
                smtp.Credentials = new System.Net.NetworkCredential(DE, PASS);
                // Timeout is in milliseconds, so a send that waits more than 10 seconds throws and
                // lands in the catch below.
                smtp.Timeout = 10000;
                smtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                smtp.Send(Email);
                smtp.Dispose();
               
                return true;
            }
            catch (Exception ex) 
            {
                // Every failure becomes a false result, and the message is kept in error instead
                // of being rethrown.
                error="Ocurrio un error: " + ex.Message;
                return false;
            }

        }
    }
}
