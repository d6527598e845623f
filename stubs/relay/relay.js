// Stand-in for the game's relay server, on socket.io. Every message is the socket.io event "message"
// carrying one JSON text with a "selector". The game announces itself with {"selector":"connection",
// "clientType":"game"}; any other client is a controller, whose messages go to the game with "id" set
// to that controller's id. The game's messages go to the controller named in "to", or to every
// controller when there is none.
const { Server } = require('socket.io');

const io = new Server(80);
let game = null;

io.on('connection', (socket) => {
	socket.on('message', (text) => {
		const data = JSON.parse(text);
		if (data.selector === 'connection' && data.clientType === 'game') {
			game = socket;
			console.log('game joined');
		} else if (socket === game) {
			if (data.to) {
				io.to(data.to).emit('message', text);
			} else {
				socket.broadcast.emit('message', text);
			}
		} else if (game) {
			data.id = socket.id;
			game.emit('message', JSON.stringify(data));
		}
	});
	socket.on('disconnect', () => {
		if (socket === game) {
			game = null;
			console.log('game left');
		}
	});
});
console.log('relay listening on port 80');
